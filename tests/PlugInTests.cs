using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Mastercam.App.Types;
using Mastercam.IO;
using MastercamSpaceClaimPlugIn;
using SpaceClaim.Api.V9;
using SpaceClaimAddInBridge;
using SpaceClaimPlugInBase;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the plug-in as the host does and the bridge as its callers do, each test with its own
    /// session folder; the messages the plug-in shows are read from the trace.
    /// </summary>
    public class PlugInTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and session
        /// root.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PlugInTests", Guid.NewGuid().ToString("N"));
        private readonly StringWriter shown = new StringWriter();
        private readonly TraceListener listener;
        private readonly MainFrontEnd plugIn = new MainFrontEnd();

        public PlugInTests()
        {
            Directory.CreateDirectory(folder);
            // Session.Root reads this variable on each access, so both the sessions the plug-in
            // starts and GetSessions use this test's folder.
            Environment.SetEnvironmentVariable("SPACECLAIM_SESSIONS", Path.Combine(folder, "sessions"));
            listener = new TextWriterTraceListener(shown);
            // Trace listeners are process-wide, so Dispose removes this one to keep later tests'
            // messages out of this writer.
            Trace.Listeners.Add(listener);
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(listener);
            // Recursive, so the session folders and any files written by the test go with it.
            Directory.Delete(folder, true);
        }

        private string WriteFile(string name, string content)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Export returns before its work item takes the gate: wait for it to be taken, then released.
        /// </summary>
        private static void WaitForExport()
        {
            // The timeout result is ignored: if the work item took and released the gate before
            // the first check, this wait runs its full second and the next one returns at once.
            SpinWait.SpinUntil(() => AddInGateKeeper.Busy, 1000);
            // Fails the test if the export is still holding the gate after 30 seconds.
            Assert.True(SpinWait.SpinUntil(() => !AddInGateKeeper.Busy, 30000));
        }

        /// <summary>
        /// Opens the file in a session through the bridge in its own domain, as sc-open does.
        /// </summary>
        private static void OpenInSpaceClaim(string file)
        {
            AddInBridge bridge = AppDomainHelper.CreateTypeInNewDomain<AddInBridge>("Tests AddInBridge");
            // The bridge's domain is unloaded when the using block ends, even when an assertion
            // throws.
            using (new AppDomainWrapper(bridge.AppDomain))
            {
                Assert.True(bridge.AttachToSpaceClaim(true));
                Assert.True(bridge.ImportToSpaceClaim(file));
            }
        }

        private static void AttachToTheSession()
        {
            // Single throws unless exactly one session folder exists.
            Api.AttachToSession(Session.GetSessions().Single());
        }

        [Fact]
        public void LifecycleCallsReturnNoErrors()
        {
            Assert.Equal(MCamReturn.NoErrors, plugIn.Init(0));
            Assert.Equal(MCamReturn.NoErrors, plugIn.Run(0));
            Assert.Equal(MCamReturn.NoErrors, plugIn.Notify(MCamEvent.PartClosed));
            Assert.Equal(MCamReturn.NoErrors, plugIn.Close(0));
        }

        [Fact]
        public void ExportReplacesTheTaggedDocumentAndImportBringsItBack()
        {
            // Snapshot of the temp folder, compared after the export to show it left no new files
            // there.
            string[] tempFiles = Directory.GetFiles(Path.GetTempPath());
            string part = WriteFile("bracket.mcx", "first");
            Assert.True(FileManager.Open(false, part, true));
            Assert.Equal(MCamReturn.NoErrors, plugIn.Export(0));
            WaitForExport();
            Assert.Empty(Directory.GetFiles(Path.GetTempPath()).Except(tempFiles));
            // Same path with new content, so the second export is for the same part.
            WriteFile("bracket.mcx", "second");
            Assert.True(FileManager.Open(false, part, true));
            Assert.Equal(MCamReturn.NoErrors, plugIn.Export(0));
            WaitForExport();

            AttachToTheSession();
            // Single shows that after two exports of the same part the session holds one window,
            // not two.
            Document document = Window.AllWindows.Single().Document;
            Assert.Equal(part, document.CustomProperties["OriginalFileName"].Value);
            // Part.Name is the copied file's name without extension, so the exported file kept the
            // base name of the CAM part.
            Assert.Equal("bracket", document.MainPart.Name);

            Assert.Equal(MCamReturn.NoErrors, plugIn.Import(0));
            Assert.Equal("", FileManager.CurrentFileName);
            // No bracket.stp may remain in the temp folder after Import.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "bracket.stp")));
            string saved = Path.Combine(folder, "saved.stp");
            Assert.True(FileManager.SaveAs(saved));
            Assert.Equal("second", File.ReadAllText(saved));
        }

        [Fact]
        public void ImportToSpaceClaimOpensTheFileAndDeletesIt()
        {
            string file = WriteFile("plate.sat", "plate");
            OpenInSpaceClaim(file);

            // ImportToSpaceClaim removes the file it was given once the document is opened.
            Assert.False(File.Exists(file));
            AttachToTheSession();
            Part part = Window.ActiveWindow.Document.MainPart;
            Assert.Equal("plate", part.Name);
            string copy = Path.Combine(folder, "copy.sat");
            part.Export(PartExportFormat.AcisText, copy, false, null);
            Assert.Equal("plate", File.ReadAllText(copy));
        }

        [Fact]
        public void SaveAsFiltersMapBackToTheirFormats()
        {
            ExportFormat format;
            Assert.True(SpaceClaimTranslator.FileFilters.TryGetFileTypeForFilter("STEP (*.stp)", out format));
            Assert.Equal(ExportFormat.STEP, format);
            Assert.True(SpaceClaimTranslator.FileFilters.TryGetFileTypeForFilter("Parasolid Text (*.x_t)", out format));
            Assert.Equal(ExportFormat.ParasolidText, format);
            // An empty filter fails and sets the format to None.
            Assert.False(SpaceClaimTranslator.FileFilters.TryGetFileTypeForFilter("", out format));
            Assert.Equal(ExportFormat.None, format);
            // Extensions given with or without a leading dot both become "*.ext", joined by ";" in
            // both the label and the pattern.
            Assert.Equal("Text (*.x_t;*.txt)|*.x_t;*.txt", SpaceClaimTranslator.FileFilters.MakeFilterString("Text", "x_t", ".txt"));
        }

        [Fact]
        public void ImportWhileTheGateIsHeldIsRefused()
        {
            using (new AddInGateKeeper())
                Assert.Equal(MCamReturn.UnableToPerformRegeneratableCommand, plugIn.Import(0));
            // Checked after the using block so the gate is released whatever the assertion inside
            // does.
            Assert.Contains("A MASTERCAM to SpaceClaim plug-in is already running.", shown.ToString());
        }

        [Fact]
        public void ImportWithoutSessionReportsItCouldNotAttach()
        {
            // No session exists, because SPACECLAIM_SESSIONS points into this test's fresh folder.
            Assert.Equal(MCamReturn.UnableToPerformRegeneratableCommand, plugIn.Import(0));
            Assert.Contains("Couldnot attach to existing SpaceClaim session.", shown.ToString());
        }

        [Fact]
        public void ImportOfAnEmptyDocumentIsRefused()
        {
            OpenInSpaceClaim(WriteFile("empty.stp", ""));
            Assert.Equal(MCamReturn.UnableToPerformRegeneratableCommand, plugIn.Import(0));
            Assert.Contains("Cannot export empty SpaceClaim document!", shown.ToString());
        }

        [Fact]
        public void ExportFromSpaceClaimRejectsAFormatWithNoMapping()
        {
            OpenInSpaceClaim(WriteFile("part.stp", "part"));
            AddInBridge bridge = AppDomainHelper.CreateTypeInNewDomain<AddInBridge>("Tests AddInBridge");
            using (new AppDomainWrapper(bridge.AppDomain))
            {
                // False where OpenInSpaceClaim passed true: the session it started is already
                // running.
                Assert.True(bridge.AttachToSpaceClaim(false));
                string file;
                var exc = Assert.Throws<ApplicationException>(() => bridge.ExportFromSpaceClaim(ExportFormat.IGES, false, out file));
                Assert.Equal("Unexpected part export format - IGES", exc.Message);
            }
        }
    }
}
