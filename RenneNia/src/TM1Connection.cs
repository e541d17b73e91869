/*
 * Holds the settings for connecting to a server: user and admin credentials, URLs, authentication
 * details, version, proxy and options for a scripted browser sign-in. Passwords are held in their
 * fields only in the form CryptoUtils.Encrypt returns and are decrypted on every read. The
 * *Encrypted properties expose or accept that stored form. The Proxy class turns a proxy URL into
 * a host, a port and an enabled flag.
 */
using System;
using RenneNia;

namespace RenneNia
{
    public class TM1Connection
    {        

        /// <summary>
        /// Sets the strings to "" so reads return "" rather than null; ConnectionType, Proxy,
        /// AuthScript, the two paths and the write directory stay null.
        /// </summary>
        public TM1Connection()
        {
            UserName = "";
            Password = "";
            AdminUserName = "";
            AdminPassword = "";
            ODATAUrl = "";

            AdminHost = "";
            TM1Server = "";

            AuthType = "";
            CertFile = "";
            CertID = "";           
            CamNamespace = "";
            CamPassport = "";
            CamUri = "";

            AuthScriptDeleteOutputFile = true;

        }

        public string UserName { get; set; }
        string _password = "";
        /// <summary>
        /// An empty or null value passes through unencrypted in both directions, so "" is never run
        /// through CryptoUtils.
        /// </summary>
        public string Password { get {

                if (string.IsNullOrEmpty(_password))
                    return _password;
                else
                    return CryptoUtils.Decrypt(_password);
            } 
            set {
                if (!string.IsNullOrEmpty(value))
                    _password = CryptoUtils.Encrypt(value);
                else
                    _password = value;
            } 
        }

        public string AdminUserName { get; set; }
        string _adminPassword = "";
        public string AdminPassword { get {

                if (string.IsNullOrEmpty(_adminPassword))
                    return _adminPassword;
                else
                    return CryptoUtils.Decrypt(_adminPassword);
            } set {
                if (!string.IsNullOrEmpty(value))
                    _adminPassword = CryptoUtils.Encrypt(value);
                else
                    _adminPassword = value;
            } 
        }

        public string PasswordEncrypted {
            get { return _password; }
            // Decrypts the given text and hands it to Password, which encrypts it again, so the
            // field then holds whatever Encrypt returns rather than necessarily the text passed
            // in.
            set { if (!string.IsNullOrEmpty(value)) Password = CryptoUtils.Decrypt(value);
                  else Password = value;
            }        
        }

        public string AdminPasswordEncrypted {
            get { return _adminPassword; }
            set { if (!string.IsNullOrEmpty(value)) AdminPassword = CryptoUtils.Decrypt(value);
                else AdminPassword = value; }
        }
        public string ODATAUrl { get; set; }

        public string AdminHost { get; set; }
        public string TM1Server { get; set; }

        public string AuthType { get; set; }
        public string ConnectionType { get; set; }
        public string CertFile { get; set; }
        public string CertID { get; set; }
        public string CamNamespace { get; set; }
        public string CamPassport { get; set; }
        public string CamUri { get; set; }

        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }

        public string TM1InstallDirectory { get; set; }

        public string Proxy { get; set; }

        //Auth Script
        string _paUsernameInputSelector = "input[name='username']";
        /// <summary>
        /// The default CSS selectors match inputs named username and password and a link with id
        /// signinbutton; the setters accept any value, including null.
        /// </summary>
        public string PAUsernameInputSelector { get {
                return _paUsernameInputSelector;
            } set { _paUsernameInputSelector = value; } }

        string _paPasswordInputSelector = "input[name='password']";
        public string PAPasswordInputSelector { get { return _paPasswordInputSelector; } set { _paPasswordInputSelector = value; } }

        string _paSigninBtnSelector = "a[id='signinbutton']";
        public string PASigninBtnSelector { get { return _paSigninBtnSelector; } set { _paSigninBtnSelector = value; } }

        int _authScriptTimeout = 15000;
        public int AuthScriptTimeout { get { return _authScriptTimeout; } set { _authScriptTimeout = value; } }

        public string AuthScript { get; set; }

        public string HeadlessBrowserPath { get; set; }

       
        public bool AuthScriptWriteToFile { get;set; }
        /// <summary>
        /// Defaults to true from the constructor, unlike the other auth script flag.
        /// </summary>
        public bool AuthScriptDeleteOutputFile { get; set; }
        public string AuthScriptWriteDirectory { get; set; }
    }


    public class Proxy
    {

        public Proxy()
        { }


        /// <summary>
        /// Parses an absolute URL into Host and Port and sets Enable; a URL without an explicit
        /// port gets the scheme default, such as 80 for http. An empty, relative or malformed URL
        /// leaves Enable false, Host null and Port 0, because the parse error is swallowed.
        /// </summary>
        public Proxy(string proxyUrl)
        {
            if (!string.IsNullOrEmpty(proxyUrl))
            {
                try
                {
                    var uri = new Uri(proxyUrl);

                    Host = uri.Host;
                    Port = uri.Port;
                    Enable = true;
                }
                catch
                {

                }
            }
        }
        public string Host { get; set; }
        public int Port { get; set; }
        public bool Enable { get; set; }

    }
}
