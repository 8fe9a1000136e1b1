using System;
using System.IO;
using SpaceClaimPlugInBase.Properties;

namespace SpaceClaimPlugInBase
{
    /// <summary>
    /// Shared services of a SpaceClaim plug-in: shows errors through the host's callback and checks
    /// that the SpaceClaim API the bridge is built against can be loaded.
    /// </summary>
    public class SpaceClaimPlugInBaseHelper
    {
        /// <summary>
        /// The API assembly the bridge is built against.
        /// </summary>
        private const string SpaceClaimApiAssemblyName = "SpaceClaim.Api.V9";

        private readonly Action<string> displayError;

        public SpaceClaimPlugInBaseHelper(Action<string> displayError)
        {
            this.displayError = displayError;
        }

        public void DisplayError(Exception exc)
        {
            displayError(exc.Message);
        }

        /// <summary>
        /// True when the API assembly lies beside the plug-in's own assemblies; otherwise shows why
        /// and returns false.
        /// </summary>
        public bool CheckSpaceClaimApiVersion()
        {
            string folder = Path.GetDirectoryName(typeof(SpaceClaimPlugInBaseHelper).Assembly.Location);
            if (File.Exists(Path.Combine(folder, SpaceClaimApiAssemblyName + ".dll")))
                return true;

            displayError(String.Format(Resources.SpaceClaimApiNotFound, SpaceClaimApiAssemblyName, folder));
            return false;
        }
    }
}
