using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Mastercam.App;
using Mastercam.App.Types;
using Mastercam.IO;
using SpaceClaimAddInBridge;
using MastercamSpaceClaimPlugIn.Properties;
using SpaceClaimPlugInBase;

namespace MastercamSpaceClaimPlugIn
{
    public class MainFrontEnd : NetHook3App
    {
        #region private members or constants

        private const ExportFormat DefaultMasterCamToSpaceClaimFormat = ExportFormat.STEP;

        private const ExportFormat DefaultSpaceClaimToMasterCamFormat = ExportFormat.AcisBinary;

        private static SpaceClaimPlugInBaseHelper plugInHelper;

        #endregion


        #region constructors

        /// <summary>
        /// Static constructor for handling the creation of the a plug-in helper object.
        /// AppDomain assembly resolver is also hooked up.  THis enables the ability to reference this assembly which
        /// contains the AddInBridge class in an external AppDomain.  Once the AppDomain is created, the AddInBridge can
        /// be remoted in via the SpaceClaimPlugInBaseHelper object.
        /// </summary>
        static MainFrontEnd()
        {
            // test for a refrenced assembly in the current directory -- always use this one
            Assembly bridgeAssy = typeof(AddInBridge).Assembly;
            // The handler only answers for the exact full name of the bridge assembly and returns
            // null for every other name, so other resolvers still get their turn.
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
            {
                if (args.Name == bridgeAssy.FullName) // check if this is the main assembly      
                    return Assembly.LoadFrom(bridgeAssy.Location);
                return null;
            };

            // instantiate the plugInHelper class
            plugInHelper = new SpaceClaimPlugInBaseHelper(DisplayErrorMessage);
        }
        #endregion

        #region methods

        /// <summary>
        /// Run is called only once when the plug-in is loaded.  This function is requred for
        /// a functional Mastercam NetHook3 plug-in.  A static method only used for a 
        /// standard call which passes in a NetHook3App object to run (like stand-alones).
        /// However for plugins we simply need to reurn a success.
        /// </summary>
        public override MCamReturn Run(int param)
        {
            return MCamReturn.NoErrors;         // for plugins only 
        }


        /// <summary>
        /// Init function gives notification to the plugin.  Return MCamReturn.NoErrors 
        /// to make sure the program loads correctly.
        /// </summary>
        /// <returns></returns>
        public override MCamReturn Init(int param)
        {
            return base.Init(param);
        }


        /// <summary>
        /// Close function gives notification to the plugin.  Its body is run only once when
        /// all plugins are unloaded.  The Mastercam.App.Types.MCamReturn is the return value.
        /// </summary>
        /// <returns></returns>
        public override MCamReturn Close(int param)
        {
            return base.Close(param);
        }


        /// <summary>
        /// Notify gives notification to the plugin.  Any code which needs to occur following
        /// a SysEvent::MCAM_EVENT_PART_CLOSED event should be placed in its body.
        /// </summary>
        /// <returns></returns>
        public override MCamReturn Notify(MCamEvent event_flag)
        {
            return base.Notify(event_flag);
        }

        /// <summary>
        /// A custom menu function given a special integer value.  This allows a generic
        /// response to a command.  We will look for an 'import' integer flag to launch
        /// the function.
        /// </summary>
        /// <param name="param">The custom param (integer) represents which custom menu item was launched.</param>
        /// <returns>MCamReturn.NoErrors if successful, or an error code if it is not</returns>
        public MCamReturn Import(int param)
        {
            // First check the gate to see if we are busy
            if (AddInGateKeeper.Busy)
            {
                DisplayErrorMessage(Resources.AddinBusy);
                return MCamReturn.UnableToPerformRegeneratableCommand;
            }

            // The gate is released when this block ends, whichever return or exception leaves it.
            using (new AddInGateKeeper()) // IDisposable used in gate keeper
            {
                if (plugInHelper.CheckSpaceClaimApiVersion() == false)
                    return MCamReturn.UnableToPerformRegeneratableCommand;

                MessageWrapper mcamBusyMessage = new MessageWrapper(Resources.ImportingActiveDocumentFromSpaceClaim);

                try
                {
                    ExportFormat format;
                    
                    AddInBridge addinBridge = AppDomainHelper.CreateTypeInNewDomain<AddInBridge>("MastercamSpaceClaim AddInBridge");
                    if (addinBridge == null)
                        throw new ApplicationException(Resources.CouldnotCreateAddinBridge);
                   
                    String fileName;
                   
                    // The wrapper is disposed before the file is opened in Mastercam, so the
                    // bridge domain does not stay alive while Mastercam reads the file.
                    using (new AppDomainWrapper(addinBridge.AppDomain))
                    {
                        if (!addinBridge.AttachToSpaceClaim(false))
                            throw new ApplicationException(Resources.CouldnotAttachToSpaceClaimSession);

                        // If SpaceClaim does not supply a preferred format, binary SAT is used for
                        // the file it writes.
                        if (!addinBridge.TryGetExportFromSpaceClaimFormat(out format))
                            format = DefaultSpaceClaimToMasterCamFormat;

                        // fileName is an out value, so it is always assigned here and can appear
                        // in the error message even when the export fails.
                        if (!addinBridge.ExportFromSpaceClaim(format, false, out fileName))
                            throw new ApplicationException(String.Format(Resources.FailedToExportFileFromSpaceClaim, fileName));
                    }

                    // at this point we've exported the document in the SpaceClaim file format
                    System.Diagnostics.Debug.WriteLine(Resources.Importing);

                    // try to import this document in MasterCAM
                    if (!FileManager.Open(true, fileName, true))
                        throw new ApplicationException(String.Format(Resources.FailedToLoadFileToMastercam, fileName));

                    // cleanup -- once finished we can remove the temporary file which was exported from SpaceClaim
                    if (File.Exists(fileName))
                        File.Delete(fileName);

                    // fit the screen
                    GraphicsManager.FitScreen();

                    // Allow user to save to a permanent file
                    FileManager.CurrentFileName = "";

                    return MCamReturn.NoErrors;
                }
                catch (Exception exc)
                {
                    plugInHelper.DisplayError(exc);
                }
                finally
                {
                    mcamBusyMessage.Dispose();
                }
            }

            // Reached only after an exception was caught and shown; every successful path returns
            // inside the try.
            return MCamReturn.UnableToPerformRegeneratableCommand;
        }

        /// <summary>
        /// Gets the file extension for a given file format
        /// </summary>
        /// <param name="fmt"></param>
        /// <returns></returns>
        private static string GetFileExtension(ExportFormat fmt)
        {
            // The extension has to match the chosen format, because SaveAs is given the full path
            // including it.
            switch (fmt)
            {
                case ExportFormat.ParasolidBinary:
                    return ".x_b";
                case ExportFormat.ParasolidText:
                    return ".x_t";
                case ExportFormat.STEP:
                    return ".stp";
                case ExportFormat.AcisText:
                    return ".sat";
                case ExportFormat.AcisBinary:
                // None and any format not listed map to the binary SAT extension, the same as
                // the import default.
                case ExportFormat.None:
                default:
                    return ".sab";
            }
        }

        /// <summary>
        /// A custom menu function given a special integer value.  This allows a generic
        /// response to a command.  We will look for an 'export' integer flag to launch
        /// the function.
        /// </summary>
        /// <param name="param">The custom param (integer) represents which custom menu item was launched.</param>
        /// <returns>MCamReturn.NoErrors if successful, or an error code if it is not</returns>
        public MCamReturn Export(int param)
        {
            // First check the gate to see if we are busy
            if (AddInGateKeeper.Busy)
            {
                DisplayErrorMessage(Resources.AddinBusy);
                return MCamReturn.UnableToPerformRegeneratableCommand;
            }

            using (new AddInGateKeeper()) // IDisposable used in gate keeper
            {
                // First check the version of the SpaceClaim Api to make sure it's compatible
                if (plugInHelper.CheckSpaceClaimApiVersion() == false)
                    return MCamReturn.UnableToPerformRegeneratableCommand;

                // this object is used for a custom progress bar text
                MessageWrapper mcamBusyMessage = new MessageWrapper(Resources.ExportingActivePartToSpaceClaim);

                try
                {
                    // the export calls back into Mastercam, so it is run on a worker thread
                    // Export returns NoErrors as soon as the work item is queued, so the result
                    // only means the export was started; failures are reported later by RunIt
                    // through DisplayError.
                    ThreadPool.QueueUserWorkItem(RunIt);
                    return MCamReturn.NoErrors;
                }
                catch (Exception exc)
                {
                    plugInHelper.DisplayError(exc);
                }
                finally
                {
                    // The prompt is cleared here right after queuing, so it is not shown for the
                    // whole time the background export runs.
                    mcamBusyMessage.Dispose();
                }
            }
            return MCamReturn.UnableToPerformRegeneratableCommand;
        }

        private static void DisplayErrorMessage(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
            // Errors are written to the trace as well as shown in a dialog, so they can still be
            // found after the dialog is closed.
            DialogManager.Error(message, Resources.MasterCAMSpaceClaimAddinDialogTitleText);
        }

        /// <summary>
        /// Saves the active Mastercam part to a temporary file and loads it in SpaceClaim.
        /// </summary>
        private static void RunIt(object state)
        {
            ExportFormat format;

            try
            {
                // RunIt takes the gate again because it runs on a pool thread after Export has
                // already left its own using block and released the gate, so the gate is held for
                // the whole background export.
                using (new AddInGateKeeper())
                {
                    AddInBridge addinBridge = AppDomainHelper.CreateTypeInNewDomain<AddInBridge>("MastercamSpaceClaim AddInBridge");
                    if (addinBridge == null)
                        throw new ApplicationException(Resources.CouldnotCreateAddinBridge);

                    using (new AppDomainWrapper(addinBridge.AppDomain))
                    {
                        if (!addinBridge.AttachToSpaceClaim(true))
                            throw new ApplicationException(Resources.CouldnotAttachToSpaceClaimSession);

                        // If SpaceClaim does not supply a preferred format, STEP is used for the
                        // file Mastercam saves.
                        if (!addinBridge.TryGetImportToSpaceClaimFormat(out format))
                            format = DefaultMasterCamToSpaceClaimFormat;

                        // use the name of the current part, or a temporary name if there is none
                        string partName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                        // With a current file such as "bracket.mcx" and the STEP format, the
                        // output is "bracket.stp" in the temp folder; a file of the same name
                        // there is written over.
                        if (!String.IsNullOrEmpty(FileManager.CurrentFileName))
                            partName = Path.GetFileNameWithoutExtension(FileManager.CurrentFileName);

                        string fileName = Path.Combine(Path.GetTempPath(), partName + GetFileExtension(format));

                        // A successful SaveAs is not trusted alone; the file must also exist
                        // before it is handed to SpaceClaim.
                        if (!FileManager.SaveAs(fileName) || !File.Exists(fileName))
                            throw new ApplicationException(String.Format(Resources.FailedToExportMastercamDoc, fileName));

                        // The temporary file is never deleted on export, because SpaceClaim opens
                        // it after this call returns.
                        if (!addinBridge.ImportToSpaceClaim(fileName, FileManager.CurrentFileName))
                            throw new ApplicationException(String.Format(Resources.FailedToLoadFileInSpaceClaim, fileName));
                    }
                }
            }
            catch (Exception exc)
            {
                plugInHelper.DisplayError(exc);
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Shows a prompt line for the life of the object; each new message clears the previous one
    /// first, and Dispose clears it again.
    /// </summary>
    public class MessageWrapper : IDisposable
    {
        public MessageWrapper(string message)
        {
            DisplayMessage(message);
        }

        public void DisplayMessage(string message)
        {
            PromptManager.Clear();
            PromptManager.WriteString(message);
        }

        public void Dispose()
        {
            // once we have been exited, we can clear progress bar
            PromptManager.Clear();
        }
    }
}
