/*
 * Moves geometry between the active SpaceClaim document and files. Imports run Document.Open
 * inside a Command task and delete the source file afterwards. The two-argument import also tags
 * the opened document with an original file name, so a later import with that name first closes
 * the tagged document. Export and Save As both validate the active main part and map ExportFormat
 * to an API format and extension. They run the export inside SetIncubatorOption, so normal
 * alignment is on only during that export, and then confirm the file exists. Save As also drives a
 * save dialog built from FileFilters and stores the chosen folder and type in user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V9;
using System.IO;
using Line = SpaceClaim.Api.V9.Geometry.Line;
using System.Windows.Forms;
using Point = SpaceClaim.Api.V9.Geometry.Point;
using Application = SpaceClaim.Api.V9.Application;
using SpaceClaimAddInBridge.Properties;

namespace SpaceClaimAddInBridge
{
    public static class SpaceClaimTranslator
    {
        /// <summary>
        /// A scoped toggle: the constructor runs the set command and Dispose runs the reset command
        /// with the same name. A null name makes both do nothing, so one using statement serves
        /// whether or not the option is wanted.
        /// </summary>
        public class SetIncubatorOption : IDisposable
        {
            private readonly string optionName;

            public SetIncubatorOption(string optionName)
            {
                if (optionName != null)
                {
                    this.optionName = optionName;
                    Command.GetCommand("SetIncubatorOption").ExecuteWithData(optionName);
                }
            }

            public void Dispose()
            {
                if (optionName != null)
                {
                    Command.GetCommand("ResetIncubatorOption").ExecuteWithData(optionName);
                }
            }
        }

        /// <summary>
        /// A missing or empty path makes the task return without opening anything, yet the method
        /// still returns true. The file is deleted once ExecuteTask returns.
        /// </summary>
        public static bool ImportToSpaceClaim(string fileName)
        {
            var executeTaskName = "Load File";
            Task loadFileTask = new Task(
                () =>
                {
                    if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                        return;

                    ImportOptions importOptions = Application.UserOptions.Import;
                    // Always unset 'UseMatchingDocuments', we don't handle
                    // files or beams with instances
                    importOptions.UseMatchingDocuments = false;

                    // Open file
                    Document.Open(fileName, importOptions);
                }
            );

            Command.ExecuteTask(executeTaskName, loadFileTask);

            // File.Exists guards the delete, so an empty or missing path does not throw here.
            if (File.Exists(fileName)) File.Delete(fileName);

            return true;
        }

        /// <summary>
        /// Before opening, scans open documents for a custom property named by
        /// Resources.OriginalFileName whose string value equals originalFileName, and closes the
        /// first match. The newly opened document gets the same property, so a later import with
        /// the same originalFileName finds and replaces it.
        /// </summary>
        public static bool ImportToSpaceClaim(string fileName, string originalFileName)
        {
            var executeTaskName = "Load File";
            Task loadFileTask = new Task(
                () =>
                {
                    if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                        return;

                    ImportOptions importOptions = Application.UserOptions.Import;
                    // Always unset 'UseMatchingDocuments', we don't handle
                    // files or beams with instances
                    importOptions.UseMatchingDocuments = false;

                    // lookup for documents having changed file name
                    Window existingWindow = null;
                    foreach (var window in Window.AllWindows)
                    {
                        var doc = window.Document;
                        // The break exits the property loop and the check below exits the window
                        // loop, so the first match in window order wins.
                        foreach (var p in doc.CustomProperties.Values)
                        {
                            if (p.Name == Resources.OriginalFileName && p.Value is string)
                            {
                                var val = (string)p.Value;
                                if (val == originalFileName)
                                {
                                    existingWindow = window;
                                    break;
                                }
                            }
                        }
                        if (existingWindow != null) break;
                    }

                    // close existing document if found
                    if (existingWindow != null)
                    {
                        // CloseDocument acts on the active window, so the matched window must be
                        // made active first.
                        Window.ActiveWindow = existingWindow;

                        Command.GetCommand("CloseDocument").Execute();
                    }
                            
                    // If the matched window still exists after the close command, nothing is
                    // opened and the old document stays.
                    if (existingWindow == null || existingWindow.IsDeleted)
                    {
                        // Open file
                        IEnumerable<Window> wList;
                        try
                        {
                            wList = Document.Open(fileName, importOptions);
                        }
                        catch (System.Exception exception)
                        {
                            // Wraps any open failure with the file name and the inner message, so
                            // callers see a single exception type.
                            throw new ApplicationException(string.Format(Resources.FailedToImportFileToSpaceClaim, fileName) + ". " + exception.Message);
                        }

                        // First() requires Open to have returned at least one window; the tag goes
                        // on that window's document.
                        CustomProperty.Create(wList.First().Document, Resources.OriginalFileName, originalFileName);
                    }
                }
            );

            Command.ExecuteTask(executeTaskName, loadFileTask);

            if (File.Exists(fileName)) File.Delete(fileName);

            return true;
        }

        /// <summary>
        /// Throws, rather than returning false, when there is no active window, no main part, or no
        /// geometry. Otherwise it writes to the temp folder, names the file after the document or
        /// part with the format's extension, and returns true with the path. Example: a document
        /// saved as models\bracket.scdoc, exported as STEP, produces bracket.stp in the temp
        /// folder.
        /// </summary>
        public static bool ExportFromSpaceClaim(ExportFormat exportFormat, bool alignNormals, out string saveFileName)
        {
            saveFileName = null;
            var window = Window.ActiveWindow;
            if (window == null)
            {
                throw new ApplicationException(Resources.SpaceClaimDocNotLoaded);
            }
            var doc = window.Document;
            if (doc == null || doc.MainPart == null)
            {
                throw new ApplicationException(Resources.SpaceClaimDocNotLoaded);
            }

            var part = doc.MainPart;
            // A deep check counts bodies or curves anywhere in the component tree, so a part whose
            // geometry sits only in sub-components still exports.
            if (!HasBodies(part, true))
            {
                throw new ApplicationException(Resources.CanNotExportEmptyDocument);
            }

            // An unsaved document has an empty Path, so the part name is used instead; any
            // extension is stripped when the temp name is built.
            var documentName = !string.IsNullOrEmpty(doc.Path) ? Path.GetFileName(doc.Path) : part.Name;

            string extension;
            // IGES and None have no mapping and throw here, before the task runs or any file is
            // written.
            PartExportFormat partExportFormat = GetPartExportFormat(exportFormat, out extension);

            // Export file to temporary file then copy it to our storage
            var filename = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(documentName)) + extension;

            // The option covers only the task; Dispose resets it even if the task throws, and the
            // file check below runs after the reset.
            using (new SetIncubatorOption(alignNormals ? "AlignFaceAndSurfaceNormalsDuringExport" : null))
            {
                var executeTaskName = Resources.ExportActiveDocument;
                Task exportTask = new Task(
                    () =>
                    {
                        ExportOptions exportOptions = null;
                        try
                        {
                            part.Export(partExportFormat, filename, true, exportOptions);
                        }
                        catch (System.Exception exception)
                        {
                            throw new ApplicationException(string.Format(Resources.FailedToExportSpaceClaimDoc, filename) + ". " + exception.Message);
                        }
                    }
                );

                Command.ExecuteTask(executeTaskName, exportTask);
            }

            // Catches the case where the task finished but left no file at the expected path.
            if (!File.Exists(filename))
            {
                throw new ApplicationException(string.Format(Resources.FailedToExportSpaceClaimDoc, filename));
            }

            saveFileName = filename;

            return true;
        }

        /// <summary>
        /// Maps six formats to the API enum and to the matching FileExtensions constant. IGES, None
        /// and any other value reach the throw, the only path on which extension stays unassigned.
        /// </summary>
        private static PartExportFormat GetPartExportFormat(ExportFormat exportFormat, out string extension)
        {
            switch (exportFormat)
            {
                case ExportFormat.AcisText:
                    extension = FileExtensions.AcisText;
                    return PartExportFormat.AcisText;
                case ExportFormat.AcisBinary:
                    extension = FileExtensions.AcisBinary;
                    return PartExportFormat.AcisBinary;
                case ExportFormat.ParasolidBinary:
                    extension = FileExtensions.ParasolidBinary;
                    return PartExportFormat.ParasolidBinary;
                case ExportFormat.ParasolidText:
                    extension = FileExtensions.ParasolidText;
                    return PartExportFormat.ParasolidText;
                case ExportFormat.Rhino:
                    extension = FileExtensions.Rhino;
                    return PartExportFormat.Rhino;
                case ExportFormat.STEP:
                    extension = FileExtensions.Step;
                    return PartExportFormat.Step;
            }

            throw new ApplicationException(string.Format(Resources.UnexpectedPartExportFormat, exportFormat));
        }

        /// <summary>
        /// A null part counts as empty, and any body or curve makes a part non-empty. With deep
        /// set, the search recurses into each component's Content and stops at the first hit.
        /// </summary>
        private static bool HasBodies(IPart part, bool deep)
        {
            if (part == null)
                return false;

            if (part.Bodies.Count > 0 || part.Curves.Count > 0)
                return true;

            if (deep)
            {
                foreach (var component in part.Components)
                {
                    if (HasBodies(component.Content, deep))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the stored FileSaveType case-insensitively, with a default of ParasolidText; it
        /// returns false if the stored text names no ExportFormat member.
        /// </summary>
        private static bool TryGetSaveAsFromSpaceClaimFormat(out ExportFormat format)
        {
            return Enum.TryParse(Settings.Default.FileSaveType, true, out format);
        }

        /// <summary>
        /// Uses the folder of the first selected file. It returns false, leaving dir empty, when no
        /// file is selected or FileInfo rejects the path.
        /// </summary>
        private static bool TryGetDirectory(FileDialog dialog, out string dir)
        {
            dir = String.Empty;
            if (dialog.FileNames.Length == 0)
                return false;

            try
            {
                FileInfo fileInfo = new FileInfo(dialog.FileNames[0]);
                dir = fileInfo.DirectoryName;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds dialog filter strings of the form "Label (*.ext)|*.ext" and a reverse map from
        /// the label part back to its format.
        /// </summary>
        public static class FileFilters
        {
            private const string optionSeparator = "|";
            private const string patternSeparator = ";";
            private const string extensionSeparator = ".";

            public static string Step =
               MakeFilterString(Resources.STEPFilter, ".stp");
            public static string AcisBinary =
                MakeFilterString(Resources.ACISBinaryFilter, ".sab");
            public static string AcisText =
                MakeFilterString(Resources.AcisTextFilter, ".sat");
            public static string ParasolidText =
                MakeFilterString(Resources.ParasolidTextFilter, ".x_t");
            private static readonly Dictionary<string, ExportFormat> filterToFileType;

            /// <summary>
            /// Static field initializers run before this body, so the filter strings exist here.
            /// Only the label before the first "|" is used as a key; None, Rhino and
            /// ParasolidBinary are skipped, and IGES has no filter, so it adds nothing.
            /// </summary>
            static FileFilters()
            {
                filterToFileType = new Dictionary<string, ExportFormat>();

                foreach (ExportFormat fileType in Enum.GetValues(typeof(ExportFormat)))
                {
                    if (fileType == ExportFormat.None || fileType == ExportFormat.Rhino
                        || fileType == ExportFormat.ParasolidBinary)
                        continue;

                    foreach (string filter in GetFileFiltersForType(fileType))
                    {
                        string[] fields = filter.Split(optionSeparator.ToCharArray());
                        filterToFileType[fields[0]] = fileType;
                    }
                }
            }

            /// <summary>
            /// Returns an empty list for formats without a filter, so callers iterate rather than
            /// index.
            /// </summary>
            public static ICollection<string> GetFileFiltersForType(ExportFormat fileType)
            {
                var filters = new List<string>();

                switch (fileType)
                {
                    case ExportFormat.AcisText:
                        filters.Add(AcisText);
                        break;
                    case ExportFormat.AcisBinary:
                        filters.Add(AcisBinary);
                        break;
                    case ExportFormat.ParasolidText:
                        filters.Add(ParasolidText);
                        break;
                    case ExportFormat.STEP:
                        filters.Add(Step);
                        break;
                }

                return filters;
            }

            /// <summary>
            /// Example: name "Name" with ".stp" gives "Name (*.stp)|*.stp". An extension without a
            /// leading dot gets one, so "stp" gives the same result. Several extensions are joined
            /// with ";" as "*.a;*.b" in both the label and the pattern.
            /// </summary>
            public static string MakeFilterString(string name, params string[] extensions)
            {
                string ext = String.Empty;
                foreach (string extension in extensions)
                {
                    if (!string.IsNullOrEmpty(ext))
                        ext += patternSeparator;
                    string se = "*";
                    if (!extension.StartsWith(extensionSeparator))
                        se += extensionSeparator;
                    se += extension;
                    ext += se;
                }

                return String.Format("{0} ({1}){2}{1}",
                                     name, ext, optionSeparator);
            }

            /// <summary>
            /// A null or empty filter yields None and false; otherwise the lookup is by the exact
            /// label text.
            /// </summary>
            public static bool TryGetFileTypeForFilter(string filter, out ExportFormat type)
            {
                if (!string.IsNullOrEmpty(filter))
                    return filterToFileType.TryGetValue(filter, out type);

                type = ExportFormat.None;
                return false;
            }
        }

        /// <summary>
        /// Finds the label among the dialog's labels and sets FilterIndex, which is 1-based, so
        /// position 0 becomes index 1. With no match, the current index is left unchanged.
        /// </summary>
        private static void SetCurrentFilter(FileDialog dialog, string filter)
        {
            if (dialog == null)
                return;

            if (string.IsNullOrEmpty(filter))
                return;

            var filterValues = ParseFilter(dialog.Filter);
            int index = Array.FindIndex(filterValues, item => item == filter);
            if (index >= 0)
                dialog.FilterIndex = index + 1;
        }

        /// <summary>
        /// An index below 1 yields an empty string, which TryGetFileTypeForFilter treats as no
        /// match.
        /// </summary>
        private static string GetCurrentFilter(FileDialog dialog)
        {
            if (dialog.FilterIndex < 1)
                return string.Empty;

            var filterValues = ParseFilter(dialog.Filter);
            return filterValues[dialog.FilterIndex - 1];
        }

        /// <summary>
        /// Keeps every even-indexed segment, which holds the labels. Example: "A (*.a)|*.a|B
        /// (*.b)|*.b" splits into four segments, and the result is "A (*.a)" and "B (*.b)". Sizing
        /// the result as Length / 2 relies on labels and patterns coming in pairs.
        /// </summary>
        private static string[] ParseFilter(string filter)
        {
            var filterValues = filter.Split("|".ToCharArray());
            if (filterValues.Length == 0)
                return new string[0];

            var result = new string[filterValues.Length / 2];
            int i = 0;
            int j = 0;
            while (i < filterValues.Length)
            {
                result[j] = filterValues[i];
                i += 2;
                ++j;
            }

            return result;
        }

        /// <summary>
        /// Runs the same checks as ExportFromSpaceClaim, but the user picks the path and type in a
        /// SaveFileDialog. A cancelled dialog still returns true with saveFileName null, so a null
        /// path marks a cancel. The remembered folder and type are persisted only after the
        /// exported file is confirmed.
        /// </summary>
        public static bool SaveAsFromSpaceClaim(bool alignNormals, out string saveFileName)
        {
            saveFileName = null;

            var window = Window.ActiveWindow;
            if (window == null)
            {
                throw new ApplicationException(Resources.SpaceClaimDocNotLoaded);
            }
            var doc = window.Document;
            if (doc == null || doc.MainPart == null)
            {
                throw new ApplicationException(Resources.SpaceClaimDocNotLoaded);
            }

            var part = doc.MainPart;
            if (!HasBodies(part, true))
            {
                throw new ApplicationException(Resources.CanNotExportEmptyDocument);
            }

            var documentName = !string.IsNullOrEmpty(doc.Path) ? Path.GetFileName(doc.Path) : part.Name;

            SaveFileDialog saveDialog = new SaveFileDialog();

            string location = Settings.Default.FileSaveLocation;
            // A stored folder is used only if it still exists; otherwise the dialog keeps its own
            // default.
            if (!string.IsNullOrEmpty(location))
            {
                var info = new DirectoryInfo(location);
                if (info.Exists)
                {
                    saveDialog.InitialDirectory = location;
                }
            }

            // Offers STEP, ACIS text and Parasolid text, in that order, as filter indexes 1 to 3;
            // all three are keys in the reverse map.
            saveDialog.Filter = string.Format("{0}|{1}|{2}", FileFilters.Step,
                                              FileFilters.AcisText,
                                              FileFilters.ParasolidText);
            ExportFormat format;
            if (TryGetSaveAsFromSpaceClaimFormat(out format))
            {
                // Preselects the first filter for the stored type by its label; a stored type
                // without a filter leaves the dialog's default choice.
                foreach (var item in FileFilters.GetFileFiltersForType(format))
                {
                    var filterValues = item.Split("|".ToCharArray());
                    SetCurrentFilter(saveDialog, filterValues[0]);
                    break;
                }
            }

            saveDialog.FileName = documentName;
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                string chosenLocation;
                if (TryGetDirectory(saveDialog, out chosenLocation))
                {
                    Settings.Default.FileSaveLocation = chosenLocation;
                }

                var filename = saveDialog.FileName;

                ExportFormat type;
                // The format comes from the chosen filter label, not from the extension typed in
                // the file name.
                if (!FileFilters.TryGetFileTypeForFilter(GetCurrentFilter(saveDialog), out type))
                {
                    throw new ApplicationException(string.Format(Resources.FailedToExportSpaceClaimDoc, filename));
                }

                // Stores the member name so TryGetSaveAsFromSpaceClaimFormat can parse it back on
                // the next Save As.
                Settings.Default.FileSaveType = Enum.GetName(typeof(ExportFormat), type);

                string extension;
                PartExportFormat partExportFormat = GetPartExportFormat(type, out extension);

                // Same scoped option as the export path, reset before the file check.
                using (new SetIncubatorOption(alignNormals ? "AlignFaceAndSurfaceNormalsDuringExport" : null))
                {
                    var executeTaskName = Resources.ExportActiveDocument;
                    Task exportTask = new Task(
                        () =>
                        {
                            ExportOptions exportOptions = null;
                            try
                            {
                                part.Export(partExportFormat, filename, true, exportOptions);
                            }
                            catch (System.Exception exception)
                            {
                                throw new ApplicationException(string.Format(Resources.FailedToExportSpaceClaimDoc, filename) + ". " + exception.Message);
                            }
                        }
                    );

                    Command.ExecuteTask(executeTaskName, exportTask);
                }

                if (!File.Exists(filename))
                {
                    throw new ApplicationException(string.Format(Resources.FailedToExportSpaceClaimDoc, filename));
                }

                // Persists both the folder and the type changed above, only after the file exists.
                Settings.Default.Save();

                saveFileName = filename;
            }

            return true;
        }

        /// <summary>
        /// Each extension includes its leading dot and is appended directly to a base file name by
        /// ExportFromSpaceClaim.
        /// </summary>
        public static class FileExtensions
        {
            public const string Step = ".stp";
            public const string AcisText = ".sat";
            public const string AcisBinary = ".sab";
            public const string ParasolidText = ".x_t";
            public const string ParasolidBinary = ".x_b";
            public const string Rhino = ".3dm";
        }
    }
}
