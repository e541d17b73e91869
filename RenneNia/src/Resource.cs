namespace RenneNia
{
    /// <summary>
    /// Default file names of the headless browser and its sign-in script, looked for beside the assembly.
    /// </summary>
    public static class Resource
    {
        public const string DefaultHeadlessBrowserName = "phantomjs.exe";
        public const string DefaultHeadlessBrowserScriptName = "camauth.js";
    }
}
