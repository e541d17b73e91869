/*
 * Holds the inputs for an automated sign-in run as settable properties with no logic: user agent,
 * endpoint and namespace, form field selectors, credentials, proxy, debug flag, browser and script
 * paths with arguments, a timeout and an output file.
 */
namespace RenneNia
{
    public class AuthScriptData
    {
        public string UserAgent { get; set; }
        public string CamDispatchUri { get; set; }
        public string CamNamespace { get; set; }        
        public string UsernameInputSelector { get; set; }
        public string PasswordInputSelector { get; set; }        
        public string SigninBtnSelector { get; set; }        
        public string Username { get; set; }
        public string Password{ get; set; }
        public Proxy Proxy { get; set; }
        public bool Debug { get; set; }

        public string HeadlessBrowserPath { get; set; }

        public string ScriptPath { get; set; }
        public string ScriptArgs { get; set; }
        public int Timeout { get; set; }


        //Write to output
        public string AuthScriptOutputFile { get; set; }
    }
}
