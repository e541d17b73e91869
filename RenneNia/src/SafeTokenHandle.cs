using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace RenneNia
{
    /// <summary>
    /// Owns the logon token returned by LogonUser and closes it when released.
    /// </summary>
    public sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return WindowsAPI.CloseHandle(handle);
        }
    }
}
