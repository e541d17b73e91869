/*
 * Declares the Win32 calls, constants and structs for running a program under another user's
 * token. A token comes from LogonUser, or from WTSQueryUserToken for the console session, and
 * DuplicateTokenEx turns it into a primary token. CreatePipe and SetHandleInformation prepare
 * handles for the child's standard streams, and CreateProcessAsUser starts the process. ReadFile,
 * WaitForSingleObject and TerminateProcess then serve the running process.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneNia
{
    /// <summary>
    /// Win32 entry points used to impersonate a user and to start a process with a user's token.
    /// </summary>
    public static class WindowsAPI
    {
        /// <summary>
        /// These are Win32 values: 2 asks LogonUser for an interactive logon, 0 picks the default
        /// provider, and MAXIMUM_ALLOWED asks DuplicateTokenEx for every right the caller may have.
        /// </summary>
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;
        public const uint MAXIMUM_ALLOWED = 0x02000000;
        public const uint WAIT_FAILED = 0xFFFFFFFF;
        /// <summary>
        /// Set in STARTUPINFO.dwFlags so the child uses hStdInput, hStdOutput and hStdError;
        /// without it, those three fields are ignored.
        /// </summary>
        public const int STARTF_USESTDHANDLES = 0x00000100;

        public enum _SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation
        }

        /// <summary>
        /// Numbered as in TOKEN_TYPE, with TokenPrimary at 1; CreateProcessAsUser needs a primary
        /// token.
        /// </summary>
        public enum _TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation
        }

        /// <summary>
        /// SetHandleInformation changes only the bits named in the mask to their values in the
        /// flags, so mask INHERIT with flags None makes a handle non-inheritable.
        /// </summary>
        [Flags]
        public enum HANDLE_FLAGS : uint
        {
            None = 0,
            INHERIT = 1,
            PROTECT_FROM_CLOSE = 2
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        /// <summary>
        /// cb must be set to the struct's size before the call; the Unicode layout matches the
        /// CharSet of the CreateProcessAsUser import.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            /// <summary>
            /// Both handles belong to the caller, who closes them with CloseHandle.
            /// </summary>
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        /// <summary>
        /// The token arrives in a SafeTokenHandle that closes itself, while WTSQueryUserToken and
        /// DuplicateTokenEx give raw handles that need CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out SafeTokenHandle phToken);

        [DllImport("kernel32.dll")]
        public static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQueryUserToken(uint sessionId, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, ref SECURITY_ATTRIBUTES lpTokenAttributes, int ImpersonationLevel, int TokenType, ref IntPtr phNewToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CreatePipe(ref IntPtr hReadPipe, ref IntPtr hWritePipe, IntPtr lpPipeAttributes, uint nSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetHandleInformation(IntPtr hObject, HANDLE_FLAGS dwMask, HANDLE_FLAGS dwFlags);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, System.Threading.NativeOverlapped[] lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);
    }
}
