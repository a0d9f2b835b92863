/*
 * Contract for impersonating the current user through a returned disposable.
 */
using System;

namespace RstMailServiceUtils
{
    public interface IImpersonationUtils
    {
        IDisposable ImpersonateCurrentUser();
    }
}
