namespace EvviTix.ES.Managed
{
    /// <summary>
    /// Where the message texts are: the folder, the base file name and the culture, as in
    /// folder "C:\App\", base name "Language" and culture "en"; the texts
    /// in use are built in.
    /// </summary>
    public class LanguageNet
    {
        public LanguageNet(string path, string baseName, string culture)
        {
        }
    }
}
