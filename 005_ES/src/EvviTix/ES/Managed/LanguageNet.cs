namespace EvviTix.ES.Managed
{
    /// <summary>
    /// Where the message texts are: the folder, the base file name and the culture, as in
    /// folder "C:\App\", base name "Language" and culture "en".
    /// </summary>
    public class LanguageNet
    {
        public LanguageNet(string path, string baseName, string culture)
        {
            Path = path;
            BaseName = baseName;
            Culture = culture;
        }

        public string Path { get; }
        public string BaseName { get; }
        public string Culture { get; }
    }
}
