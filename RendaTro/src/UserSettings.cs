namespace RendaTro
{
    /// <summary>
    /// The user's own settings file (Options.GetUserSettingsFilename); the main window holds one
    /// once it is read.
    /// </summary>
    public class UserSettings
    {
    }
}
