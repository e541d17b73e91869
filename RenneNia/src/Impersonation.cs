using System;
using System.Linq;
using System.Text;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace RenneNia
{
    public class Impersonation
    {
        public delegate void AsyncMethodCaller(string data);
        /// <summary>
        /// Impersonates the given user.
        /// </summary>
        /// <param name="Username">User name that should be impersonated</param>
        /// <param name="Password">Password of the impersonated user</param>
        /// <param name="Domain">Domain of the impersonated user</param>
        /// <param name="safeTokenHandle"> Token of the impersonated user/returns</param>
        /// <returns>The impersonation context</returns>
        public static WindowsImpersonationContext Impersonate(string Username, string Password, string Domain, out SafeTokenHandle safeTokenHandle)
        {
            //call and check windows impersonation.
            bool returnValue = WindowsAPI.LogonUser(Username, Domain, Password, WindowsAPI.LOGON32_LOGON_INTERACTIVE, WindowsAPI.LOGON32_PROVIDER_DEFAULT, out safeTokenHandle);
            // Holds the context returned to the caller; the caller must pass it to Unimpersonate
            // to restore the original identity and must close safeTokenHandle.
            WindowsImpersonationContext impersonatedUser = null;

            //Win32 return false represents failure.
            if (false == returnValue)
            {
                // Read the Win32 error immediately, before any other API call can overwrite it.
                int error = Marshal.GetLastWin32Error();
                string errorDescription = string.Format("LogonUser failed with error code : {0}", error);
                throw new System.ApplicationException(errorDescription);
            }

            //user verified, return impersonation context.
            using (WindowsIdentity newId = new WindowsIdentity(safeTokenHandle.DangerousGetHandle()))
            {

                // WindowsIdentity duplicates the token, so disposing newId here does not end the
                // impersonation; the returned context stays valid.
                impersonatedUser = newId.Impersonate();
            }

            return impersonatedUser;

        }

        /// <summary>
        /// Impersonate the console logged on user or the current user.
        /// </summary>
        /// <returns>Impersonated security context</returns>
        public static WindowsImpersonationContext Impersonate()
        {
            // Any failure, including a zero token from GetCurrentUserToken, is rethrown with only
            // the inner message, so the original stack trace is lost.
            try
            {
                // Get the current user token
                IntPtr currentUserToken = GetCurrentUserToken();

                //impersonate the user.
                return WindowsIdentity.Impersonate(currentUserToken);
            }
            catch(Exception ex)
            {
                throw new Exception("Error occurred while impersonating the user. " + ex.Message);
            }
        }

        /// <summary>
        /// Prefers the token of the user on the active console session. WTSQueryUserToken only
        /// succeeds when the caller runs as a service with the required privilege, so otherwise
        /// this falls back to the process's own token.
        /// </summary>
        private static IntPtr GetCurrentUserToken()
        {
            // Currently get the user token from the console session 
            uint sessionId = WindowsAPI.WTSGetActiveConsoleSessionId();
            // Stays zero if both the console query and the fallback fail; callers get IntPtr.Zero
            // rather than an exception here.
            IntPtr currentUserToken = IntPtr.Zero;

            //attempt to get the token from the console session.
            if (!WindowsAPI.WTSQueryUserToken(sessionId, out currentUserToken) || (currentUserToken == IntPtr.Zero))
            {
                // The token from WindowsIdentity.Token is owned by that identity, whereas the
                // console token must be closed by the caller; the two paths have different
                // ownership.
                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                if (currentUser != null)
                    currentUserToken = currentUser.Token;
            }
            return currentUserToken;
        }
        /// <summary>
        /// Unimpersonates the context user
        /// </summary>
        /// <param name="context">Impersonation context</param>
        public static void Unimpersonate(WindowsImpersonationContext context)
        {
            // Passing a zero token skips the CloseHandle step, so only the impersonation is
            // undone.
            Unimpersonate(context, IntPtr.Zero);
        }

        /// <summary>
        /// Unimpersonates the context user.
        /// Also closes the handle of the impersonated user
        /// </summary>
        /// <param name="context">Impersonation context</param>
        /// <param name="hToken">Impersonated user token</param>
        public static void Unimpersonate(WindowsImpersonationContext context, IntPtr hToken)
        {
            //cancel impersonation
            if (context != null)
            {
                // Undo must run before the token is closed so the thread is back on its own
                // identity first.
                try
                {
                    context.Undo();
                }
                catch (Exception ex)
                {
                    // An Undo failure throws before the handle-closing step, so hToken is left
                    // open in that case.
                    throw new Exception("Error occurred while unimpersonating the user. " + ex.Message);
                }
            }
            //Close the token handle.
            if (hToken != IntPtr.Zero)
            {
                try
                {
                    // Failures while closing are swallowed so cleanup never masks the caller's own
                    // outcome.
                    WindowsAPI.CloseHandle(hToken);
                }
                catch { }
            }
        }

        /// <summary>
        /// Starts a process using the specified credentials. If no credentials are provided, then the process is started using the credentials of the hosting process.
        /// </summary>
        /// <param name="processStartInfo">Process Start Info</param>

        public static void StartProcessAsUser(ProcessStartInfo processStartInfo)
        {
            //a bunch of handle placeholders.
            IntPtr dupeTokenHandle = IntPtr.Zero;
            // Only set when all three credentials are present; the SafeTokenHandle owns the logon
            // token and is closed in the finally below.
            SafeTokenHandle hUserToken = null;
            IntPtr currentUserToken = IntPtr.Zero;

            // Nulls for security attributes mean the same security attributes as the calling process.
            WindowsAPI.SECURITY_ATTRIBUTES securityAttributes = new WindowsAPI.SECURITY_ATTRIBUTES();
            // nLength must hold the marshalled struct size or DuplicateTokenEx rejects the
            // attributes.
            securityAttributes.nLength = (uint)Marshal.SizeOf(securityAttributes);
            securityAttributes.lpSecurityDescriptor = IntPtr.Zero;
            // Makes the duplicated token handle inheritable by child processes.
            securityAttributes.bInheritHandle = true;

            // Logon is attempted only when user name, domain and password are all non-empty; if
            // any is missing, the console or current user is used instead.
            bool retVal = false;

            //if user name is not blank, password is not blank and domain is not blank
            if (!String.IsNullOrEmpty(processStartInfo.Username) && !String.IsNullOrEmpty(processStartInfo.Domain) && !String.IsNullOrEmpty(processStartInfo.Password))
            {
                //1. If a user name is specified, then attempt to log on the user.
                retVal = WindowsAPI.LogonUser(processStartInfo.Username, processStartInfo.Domain, processStartInfo.Password, WindowsAPI.LOGON32_LOGON_INTERACTIVE, WindowsAPI.LOGON32_PROVIDER_DEFAULT, out hUserToken);
                // The error code is read before any further Win32 call so it reflects LogonUser.
                if (!retVal)
                    throw new Exception("Unable to start process as user [" + processStartInfo.Username + "]. Error code [" + Marshal.GetLastWin32Error() + "].");

                try
                {
                    //start the process using the token of the user.
                    StartProcess(processStartInfo, hUserToken.DangerousGetHandle());
                }
                finally
                {
                    if(hUserToken != null)
                        hUserToken.Close();
                }

            }
            else
            {
                //2. If no user is specified, the current user is impersonated, and the process is started using the impersonated users credentials.
                //Impersonate the current task. Either console user or NT AUTHORITY / SYSTEM.

                //get the current user token.
                currentUserToken = GetCurrentUserToken();

                // CreateProcessAsUser needs a primary token, so the impersonation or console token
                // is duplicated as TokenPrimary.
                retVal = WindowsAPI.DuplicateTokenEx(currentUserToken,
                                               WindowsAPI.MAXIMUM_ALLOWED,
                                               ref securityAttributes,
                                               (int)WindowsAPI._SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
                                               (int)WindowsAPI._TOKEN_TYPE.TokenPrimary,
                                               ref dupeTokenHandle);

                // currentUserToken itself is never closed here, only the duplicate.
                if (!retVal)
                    throw new Exception("Unable to start process as current user. Error code [" + Marshal.GetLastWin32Error() + "].");

                try
                {
                    //start the process using the token.
                    StartProcess(processStartInfo, dupeTokenHandle);
                }
                finally
                {
                    // The duplicate is closed even when StartProcess throws.
                    if (dupeTokenHandle != IntPtr.Zero)
                        WindowsAPI.CloseHandle(dupeTokenHandle);
                }

            }
        }

        /// <summary>
        /// Marshal.GetLastWin32Error is read when this message is built, so it must be called right
        /// after the failing API call.
        /// </summary>
        private static string GetDescriptiveError(string error, ProcessStartInfo processStartInfo)
        {
            string strError = "Error occurred while attempting to run process as ";
            if (!String.IsNullOrEmpty(processStartInfo.Username))
                strError += "user [" + processStartInfo.Username + "].";
            else
                strError += "current user.";
            strError += "Error [" + error + "]. Target process [" + processStartInfo.ExePath + "]. Error code [" + Marshal.GetLastWin32Error() + "].";

            return strError;
        }

        /// <summary>
        /// Starts the process, waits up to Timeout milliseconds, optionally reads stdout and stderr
        /// once through pipes, and then always terminates it.
        /// </summary>
        private static void StartProcess(ProcessStartInfo processStartInfo, IntPtr hToken)
        {
            //Process IOPipe handles
            IntPtr hStdOutPipe = IntPtr.Zero;//used to read data back from process started.
            // The parent keeps the write end of the child's stdin; nothing is written to it here.
            IntPtr hInputWritePipe = IntPtr.Zero;//used to write data to process started.
            IntPtr hErrorPipe = IntPtr.Zero;//used to read error messages from process started

            //other handle placeholders
            IntPtr hInputReadTmpPipe = IntPtr.Zero;
            // Write ends handed to the child as stdout and stderr; the parent's copies are closed
            // once the child has been created.
            IntPtr hOutputWritePipe = IntPtr.Zero;
            IntPtr hErrorWritePipe = IntPtr.Zero;

            WindowsAPI.PROCESS_INFORMATION processInformation = new WindowsAPI.PROCESS_INFORMATION(); // Receives process information about the new process
            WindowsAPI.STARTUPINFO startupInfo = new WindowsAPI.STARTUPINFO();
            // cb must equal the struct size or CreateProcessAsUser fails.
            startupInfo.cb = Marshal.SizeOf(startupInfo);

            bool retVal = false;
            // Starting at WAIT_FAILED means a result that was never set cannot be read as success.
            uint returnCode = WindowsAPI.WAIT_FAILED;

            //start the process with the token, more control on how the process should behave, run as user always.

            try
            {
                //(v5.4.1) If the client wants to redirect input, output and error to DALRIVIK.uTrigger, then create the pipes.
                if (processStartInfo.EnableIOPipes)
                {
                    //set the corresponding flags to use custom streams as std handles (i/o/error)
                    startupInfo.dwFlags = WindowsAPI.STARTF_USESTDHANDLES;
                    //this bit is required to send the handle back from the other side of the pipe.
                    WindowsAPI.SECURITY_ATTRIBUTES pipeSecurityAttributes = new WindowsAPI.SECURITY_ATTRIBUTES();
                    // Pipe handles are created inheritable so the child receives its ends through
                    // bInheritHandle = true below.
                    pipeSecurityAttributes.nLength = (uint)Marshal.SizeOf(pipeSecurityAttributes);
                    pipeSecurityAttributes.lpSecurityDescriptor = IntPtr.Zero;
                    pipeSecurityAttributes.bInheritHandle = true;

                    // This unmanaged block is never freed.
                    IntPtr pAttr = Marshal.AllocHGlobal(Marshal.SizeOf(pipeSecurityAttributes));
                    Marshal.StructureToPtr(pipeSecurityAttributes, pAttr, true);

                    //Output Pipes to read-from & write-to
                    retVal = WindowsAPI.CreatePipe(ref hStdOutPipe, ref hOutputWritePipe, pAttr, 0);
                    startupInfo.hStdOutput = hOutputWritePipe;
                    // The parent's read end is made non-inheritable so the child does not hold it
                    // open.
                    retVal = WindowsAPI.SetHandleInformation(hStdOutPipe, WindowsAPI.HANDLE_FLAGS.INHERIT, 0);

                    //Input Pipes: to read and write to
                    retVal = WindowsAPI.CreatePipe(ref hInputReadTmpPipe, ref hInputWritePipe, pAttr, 0);
                    // Child reads stdin from this end; the parent's write end is made
                    // non-inheritable next.
                    startupInfo.hStdInput = hInputReadTmpPipe;
                    retVal = WindowsAPI.SetHandleInformation(hInputWritePipe, WindowsAPI.HANDLE_FLAGS.INHERIT, 0);

                    //Error pipes : to read and write to
                    retVal = WindowsAPI.CreatePipe(ref hErrorPipe, ref hErrorWritePipe, pAttr, 0);
                    startupInfo.hStdError = hErrorWritePipe;
                    // Return values of CreatePipe and SetHandleInformation are overwritten without
                    // checks.
                    retVal = WindowsAPI.SetHandleInformation(hErrorPipe, WindowsAPI.HANDLE_FLAGS.INHERIT, 0);
                }

                //build the execute command.
                string commandLine = processStartInfo.ExePath;
                if (!String.IsNullOrEmpty(processStartInfo.Arguments))
                    commandLine += " " + processStartInfo.Arguments;

                // bInheritHandles is true, so the child inherits every inheritable handle.
                // Creation flags are 0 and the environment is IntPtr.Zero.
                retVal = WindowsAPI.CreateProcessAsUser(hToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, true, 0, IntPtr.Zero, processStartInfo.CurrentDirectory, ref startupInfo, out processInformation);
                if (!retVal)
                    throw new Exception(GetDescriptiveError("Unable to start process", processStartInfo));

                if (processStartInfo.EnableIOPipes)
                {
                    WindowsAPI.CloseHandle(hOutputWritePipe);
                    hOutputWritePipe = IntPtr.Zero;
                    WindowsAPI.CloseHandle(hErrorWritePipe);
                    hErrorWritePipe = IntPtr.Zero;
                }

                // Timeout is cast to uint, so a value of -1 becomes INFINITE. The wait runs before
                // the pipes are read, so a child that fills its 4096-byte pipe buffer can block
                // until the timeout expires.
                returnCode = WindowsAPI.WaitForSingleObject(processInformation.hProcess, (uint)processStartInfo.Timeout);
                if (returnCode == WindowsAPI.WAIT_FAILED)
                    throw new Exception(GetDescriptiveError("Error in WaitForSingleObject", processStartInfo));

                //(v5.4.1) Client doesnt want to redirect stdout, error to uTrigger : Do nothing!
                if (processStartInfo.EnableIOPipes)
                {
                    //ReadFile from the pipe and Process output
                    uint size = 4096;
                    // Output is collected into one string and delivered in a single callback after
                    // the child has exited or timed out.
                    string readSoFar = "";
                    byte[] s_data = new byte[size];
                    uint s_read;

                    if (processStartInfo.OutputDataReceived != null)
                    {
                        while (true)
                        {
                            // Blocks while the child still holds the write end open; end-of-file
                            // is signalled once the child has closed it.
                            retVal = WindowsAPI.ReadFile(hStdOutPipe, s_data, size, out s_read, null);

                            // A multi-byte UTF-8 character split across two reads is decoded
                            // separately in each chunk.
                            readSoFar += System.Text.Encoding.UTF8.GetString(s_data, 0, (int)s_read);
                            if (retVal && s_read != 0)
                            {
                                // A short read is taken to mean the buffer is drained; a read of
                                // exactly 4096 bytes loops again.
                                if (s_read < size)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        //write the data received from the pipe
                        if (!String.IsNullOrEmpty(readSoFar))
                        { processStartInfo.OutputDataReceived(readSoFar); }
                    }

                    // Stderr is read only after stdout, using the same short-read stop rule.
                    if (processStartInfo.ErrorDataReceived != null)
                    {
                        //erros
                        readSoFar = "";
                        while (true)
                        {
                            retVal = WindowsAPI.ReadFile(hErrorPipe, s_data, size, out s_read, null);
                            string sReadData = System.Text.Encoding.UTF8.GetString(s_data, 0, (int)s_read);
                            readSoFar += sReadData;
                            if (retVal && s_read != 0)
                            {
                                if (s_read < size)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        //write the data received from the pipe
                        if (!String.IsNullOrEmpty(readSoFar))
                        { processStartInfo.ErrorDataReceived(readSoFar); }
                    }

                    
                }
            }
            finally
            {
                // All six pipe handles are closed, both ends, once reading is done or has failed.
                if (processStartInfo.EnableIOPipes)
                {
                    WindowsAPI.CloseHandle(hErrorPipe);
                    WindowsAPI.CloseHandle(hErrorWritePipe);
                    WindowsAPI.CloseHandle(hStdOutPipe);
                    WindowsAPI.CloseHandle(hOutputWritePipe);
                    WindowsAPI.CloseHandle(hInputReadTmpPipe);
                    WindowsAPI.CloseHandle(hInputWritePipe);

                }
                // hProcess is never closed; it is only passed to TerminateProcess.
                WindowsAPI.CloseHandle(processInformation.hThread);

                // The child is always terminated, so anything still running after the wait or
                // timeout is killed with exit code 0.
                WindowsAPI.TerminateProcess(processInformation.hProcess, 0);
            }
        }
    }
}
