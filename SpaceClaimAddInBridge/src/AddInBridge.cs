using System;
using System.Windows.Forms;
using SpaceClaim.Api.V9;
using SpaceClaimAddInBridge.Properties;

namespace SpaceClaimAddInBridge
{
    /// <summary>
    /// This is the connection class for the SpaceClaim Add-In bridge.
    /// It is created using that same AppDomain as the SpaceClaim
    /// and provides simplified interface and dedicated methods for operations that rely on specific
    /// SpaceClaim Add-In API calls.
    /// </summary>
    public class AddInBridge : MarshalByRefObject
    {
        static AddInBridge()
        {
            // Explicit static initializer is needed in order to initialize the API
            // before the first method call to it.
            SpaceClaim.Api.V9.Api.Initialize();
        }

        /// <summary>
        /// Attach our bridge to SpaceClaim process.
        /// </summary>
        /// <param name="startIfNotFound"></param>
        /// <returns>true, if the bridge is attached to a session</returns>
        public bool AttachToSpaceClaim(bool startIfNotFound)
        {
            Session session = SearchSpaceClaimSession();

            // if no session was found...
            if (session == null)
            {
                // When starting is not allowed, a missing session is an error, not a false return.
                if (!startIfNotFound)
                    throw new ApplicationException(Resources.CouldnotAttachToExistingSpaceClaimSession);
                // If we didn't find it, we need to start a new session
                session = Session.Start(120000);

                // If we still didn't get one, something must be wrong...
                if (session == null)
                    throw new ApplicationException(Resources.FailedToLaunchSpaceClaim);
            }

            // Then we bind to it - creating a new application client.
            Api.AttachToSession(session);

            // False only if attaching left no session. Every other failure surfaces as an
            // exception.
            return Api.Session != null;
        }

        /// <summary>
        /// Retrieves current app domain in SpaceClaim installation directory.
        /// </summary>
        public System.AppDomain AppDomain
        {
            // Through a remoting proxy this returns the domain the bridge lives in, not the
            // caller's.
            get { return System.AppDomain.CurrentDomain; }
        }

        /// <summary>
        /// Returns the first session GetSessions yields, or null when none is running. With several
        /// sessions, the enumeration order decides which one is used.
        /// </summary>
        private Session SearchSpaceClaimSession()
        {
            foreach (var session in Session.GetSessions())
                return session;
            return null;
        }

        /// <summary>
        /// Export SpaceClaim part in specified exchange format
        /// </summary>
        /// <param name="exportFormat">exchange format</param>
        /// <param name="alignNormals">whether to align the surface and face normals when exporting</param>
        /// <param name="filename">path to the exported file</param>
        public bool ExportFromSpaceClaim(ExportFormat exportFormat, bool alignNormals, out string filename)
        {
            return SpaceClaimTranslator.ExportFromSpaceClaim(exportFormat, alignNormals, out filename);
        }

        /// <summary>
        /// SaveAs active SpaceClaim part in file.
        /// </summary>
        /// <param name="alignNormals">whether to align the surface and face normals when exporting</param>
        /// <param name="filename">path to the exported file</param>
        public bool SaveAsFromSpaceClaim(bool alignNormals, out string filename)
        {
            return SpaceClaimTranslator.SaveAsFromSpaceClaim(alignNormals, out filename);
        }

        public bool ImportToSpaceClaim(string filename)
        {
            return SpaceClaimTranslator.ImportToSpaceClaim(filename);
        }

        public bool ImportToSpaceClaim(string filename, string originalFileName)
        {
            return SpaceClaimTranslator.ImportToSpaceClaim(filename, originalFileName);
        }

        /// <summary>
        /// Parsing ignores case. Enum.TryParse also accepts numeric strings, including numbers that
        /// match no member, so true does not guarantee a named format.
        /// </summary>
        public bool TryGetImportToSpaceClaimFormat(out ExportFormat format)
        {
            return Enum.TryParse(Settings.Default.ToSpaceClaimFormat, true, out format);
        }

        public bool TryGetExportFromSpaceClaimFormat(out ExportFormat format)
        {
            return Enum.TryParse(Settings.Default.FromSpaceClaimFormat, true, out format);
        }
    }
}
