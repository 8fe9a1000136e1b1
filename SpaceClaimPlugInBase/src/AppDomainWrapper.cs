using System;

namespace SpaceClaimPlugInBase
{
    /// <summary>
    /// Unloads the wrapped AppDomain on Dispose, so a domain does not outlive its using block.
    /// </summary>
    public class AppDomainWrapper : IDisposable
    {
        private readonly AppDomain domain;

        public AppDomainWrapper(AppDomain domain)
        {
            this.domain = domain;
        }

        public void Dispose()
        {
            AppDomain.Unload(domain);
        }
    }
}
