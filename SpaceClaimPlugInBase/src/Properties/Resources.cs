/*
 * Reads strings by name from the resource set embedded in this assembly.
 */
using System.Resources;

namespace SpaceClaimPlugInBase.Properties
{
    /// <summary>
    /// Looks up the strings of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The base name must match the embedded resource's namespace-qualified name, or lookups
        /// throw MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager resourceManager =
            new ResourceManager("SpaceClaimPlugInBase.Properties.Resources", typeof(Resources).Assembly);

        internal static string SpaceClaimApiNotFound
        {
            get { return resourceManager.GetString("SpaceClaimApiNotFound"); }
        }
    }
}
