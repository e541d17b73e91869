using System;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region Connect / Server Methods

        /// <summary>
        /// Starts the native API before a CAM login: initializes the library, opens the user handle,
        /// sets the admin host and the SSL certificate, and creates the connect pool that the login
        /// and the later value calls use. A session opened before is closed first, together with its
        /// server handle, so the login that follows makes a new one.
        /// </summary>
        /// <param name="adminHost">Admin host</param>
        /// <param name="certFile">ssl cert file (and path)</param>
        /// <param name="certID">ssl cert id (with no path)</param>
        private void SystemInitialize(string adminHost, string certFile, string certID)
        {
            if (hConnectUser != IntPtr.Zero)
            {
                TM1ValPoolDestroy(hConnectPool);
                TM1SystemClose(hConnectUser);
                hConnectPool = IntPtr.Zero;
                hConnectUser = IntPtr.Zero;
                hServer = IntPtr.Zero;
            }

            // SetDllDirectory and LoadLibrary are Windows calls. Elsewhere the runtime finds the
            // library by its own search when the first import is called.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                TM1APIInitialize();
            else
                _dllTM1APIInitialize();

            TM1SystemOpen();
            TM1SystemAdminHostSet(adminHost);
            TM1SystemSetAdminSSLCertAuthority(certFile);
            TM1SystemSetAdminSSLCertID(certID);
            hConnectPool = TM1ValPoolCreate();
        }

        #endregion Connect / Server Methods
    }
}
