using System;
using System.ServiceModel;
using System.Security.Principal;

namespace Seagull.Services.PrintScheduler.Server
{
    /// <summary>
    /// Impersonates the WCF caller for as long as the instance lives; dispose it to revert to the
    /// service identity.
    /// </summary>
    internal class ImpersonationContext : IDisposable
    {
        private WindowsImpersonationContext _impersonationContext;

        public ImpersonationContext()
        {
            // Impersonates only at the Impersonation level; with any other level the thread keeps
            // the service identity and IsImpersonating is false.
            // Without a Windows caller (no WCF security context, as on Mono) the thread keeps the
            // service identity too.
            var caller = ServiceSecurityContext.Current != null ? ServiceSecurityContext.Current.WindowsIdentity : null;
            if (caller != null && caller.ImpersonationLevel == TokenImpersonationLevel.Impersonation)
            {
                _impersonationContext = caller.Impersonate();
            }
        }

        public bool IsImpersonating
        {
            get
            { return (_impersonationContext != null); }
        }

        #region IDisposable implementation

        private bool disposed = false;

        public void Dispose()
        {
            GC.SuppressFinalize(this);

            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A second Dispose throws rather than being ignored.
                if (disposed)
                    throw new ObjectDisposedException("The impersonation context has already been disposed");

                // Free managed resources
                if (_impersonationContext != null)
                {
                    // Undo must run before Dispose to restore the thread's original identity.
                    _impersonationContext.Undo();
                    _impersonationContext.Dispose();
                }

                disposed = true;
            }
        }

        #endregion
        
    }
}
