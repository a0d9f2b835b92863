/*
 * Lets code run under the identity of the user who owns the first explorer process found.
 * ImpersonateCurrentUser finds that process, and GetImpersonationToken opens its token and
 * duplicates it as an impersonation token. Impersonate then wraps the duplicate in a
 * WindowsIdentity and starts impersonating on the calling thread. The caller must dispose the
 * returned object to revert. A null result means no impersonation took place, and the cause has
 * been logged.
 */
using NLog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace RstMailServiceUtils
{
    public class ImpersonationUtils : IImpersonationUtils
    {
        private const int MaximumAllowed = 0x02000000;
        private const int TokenDuplicate = 2;
        private const int SecurityImpersonation = 2;
        private const int TokenImpersonation = 2;

        private readonly ILogger _logger;

        public ImpersonationUtils(ILogger logger)
        {
            _logger = logger;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool DuplicateTokenEx(IntPtr hExistingToken, Int32 dwDesiredAccess, ref SECURITY_ATTRIBUTES lpThreadAttributes, Int32 ImpersonationLevel, Int32 dwTokenType, ref IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr ProcessHandle, Int32 DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);
        
        /// <summary>
        /// Passed by reference to DuplicateTokenEx. nLength must hold the struct's marshaled size,
        /// which is set before the call.
        /// </summary>
        struct SECURITY_ATTRIBUTES
        {
            public Int32 nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        private IntPtr GetImpersonationToken(Process process)
        {
            IntPtr processTokenHandle = IntPtr.Zero;
            IntPtr tokenHandle = IntPtr.Zero;

            try
            {
                // Duplicate access on the process token is enough for DuplicateTokenEx. If opening
                // fails, tokenHandle stays zero, and the caller treats zero as failure.
                if (OpenProcessToken(process.Handle, TokenDuplicate, ref processTokenHandle))
                {
                    SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                    sa.nLength = Marshal.SizeOf(sa);

                    // Requests a token of impersonation type at impersonation level, which is what
                    // WindowsIdentity.Impersonate needs. On failure tokenHandle stays zero.
                    if (!DuplicateTokenEx(processTokenHandle, MaximumAllowed, ref sa, SecurityImpersonation, TokenImpersonation, ref tokenHandle))
                    {
                        _logger.Error("DuplicateTokenEx failed 0x{0:X}", Marshal.GetLastWin32Error());
                    }
                }
                else
                {
                    _logger.Error("OpenProcessToken failed 0x{0:X}", Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // The process token is closed in every path; the duplicate is returned, and
                // Impersonate closes it.
                if (processTokenHandle != IntPtr.Zero)
                {
                    CloseHandle(processTokenHandle);
                }
            }

            return tokenHandle;
        }

        /// <summary>
        /// The identity may be disposed once Impersonate has returned, because the returned context
        /// keeps its own handle; the identity copies the token, so the token is closed here.
        /// Returns null if impersonation throws.
        /// </summary>
        private IDisposable Impersonate(IntPtr token)
        {
            try
            {
                using (WindowsIdentity user = new WindowsIdentity(token))
                {
                    // Disposing the returned context reverts the thread, so the caller controls
                    // how long impersonation lasts.
                    return user.Impersonate();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                CloseHandle(token);
            }

            return null;
        }

        public IDisposable ImpersonateCurrentUser()
        {
            // If several explorer processes exist, for example under several signed-in sessions,
            // the one GetProcessesByName lists first is used.
            var process = Process.GetProcessesByName("explorer").FirstOrDefault();

            if (process != null)
            {
                var token = GetImpersonationToken(process);

                if (token != IntPtr.Zero)
                {
                    return Impersonate(token);
                }
            }

            // Also reached when explorer was found but its token could not be obtained; that cause
            // was logged earlier.
            _logger.Error("explorer.exe process was not found");
            return null;
        }
    }
}
