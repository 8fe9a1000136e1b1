// Stand-in for the CAD program and its API (SpaceClaim.Api.V9): documents of the attached session.
// A document is a folder under <session>/documents holding the file it was opened from and its
// custom properties (properties/<name>); <session>/active names the active window's document.
// One window per document. There is no geometry kernel: a document holds bytes, not shapes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IOPath = System.IO.Path;

namespace SpaceClaim.Api.V9
{
    public class Document
    {
        internal Document(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; }

        /// <summary>
        /// The file it was opened from, as copied into the session.
        /// </summary>
        internal string ContentFile
        {
            get { return Directory.GetFiles(Folder).Single(); }
        }

        /// <summary>
        /// Empty: a document opened from a file has never been saved.
        /// </summary>
        public string Path
        {
            get { return String.Empty; }
        }

        public Part MainPart
        {
            get { return new Part(this); }
        }

        public IDictionary<string, CustomProperty> CustomProperties
        {
            get
            {
                var properties = new Dictionary<string, CustomProperty>();
                string folder = IOPath.Combine(Folder, "properties");
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder))
                        properties[IOPath.GetFileName(file)] = new CustomProperty(IOPath.GetFileName(file), File.ReadAllText(file));
                }
                return properties;
            }
        }

        /// <summary>
        /// Adds a document holding the file's bytes and makes its window the active one.
        /// </summary>
        public static IEnumerable<Window> Open(string path, ImportOptions options)
        {
            byte[] content = File.ReadAllBytes(path);
            string documents = IOPath.Combine(Session.Attached.Folder, "documents");
            int last = Directory.Exists(documents)
                ? Directory.GetDirectories(documents).Select(folder => Int32.Parse(IOPath.GetFileName(folder))).DefaultIfEmpty(0).Max()
                : 0;
            string documentFolder = Directory.CreateDirectory(IOPath.Combine(documents, (last + 1).ToString("D4"))).FullName;
            File.WriteAllBytes(IOPath.Combine(documentFolder, IOPath.GetFileName(path)), content);

            var window = new Window(documentFolder);
            Window.ActiveWindow = window;
            return new[] { window };
        }
    }

    public class Window
    {
        private readonly string documentFolder;

        internal Window(string documentFolder)
        {
            this.documentFolder = documentFolder;
        }

        private static string ActiveFile
        {
            get { return IOPath.Combine(Session.Attached.Folder, "active"); }
        }

        /// <summary>
        /// In opening order.
        /// </summary>
        public static IEnumerable<Window> AllWindows
        {
            get
            {
                string documents = IOPath.Combine(Session.Attached.Folder, "documents");
                if (!Directory.Exists(documents))
                    return new Window[0];
                return Directory.GetDirectories(documents).OrderBy(folder => folder).Select(folder => new Window(folder)).ToArray();
            }
        }

        /// <summary>
        /// Null when no document is open or the active one was closed.
        /// </summary>
        public static Window ActiveWindow
        {
            get
            {
                if (!File.Exists(ActiveFile))
                    return null;
                var window = new Window(File.ReadAllText(ActiveFile));
                return window.IsDeleted ? null : window;
            }
            set { File.WriteAllText(ActiveFile, value.documentFolder); }
        }

        public Document Document
        {
            get { return new Document(documentFolder); }
        }

        public bool IsDeleted
        {
            get { return !Directory.Exists(documentFolder); }
        }

        internal void Close()
        {
            Directory.Delete(documentFolder, true);
        }
    }

    public interface IPart
    {
        ICollection<object> Bodies { get; }

        ICollection<object> Curves { get; }

        IEnumerable<Component> Components { get; }
    }

    public class Part : IPart
    {
        private readonly Document document;

        internal Part(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Named after the file the document was opened from.
        /// </summary>
        public string Name
        {
            get { return IOPath.GetFileNameWithoutExtension(document.ContentFile); }
        }

        /// <summary>
        /// One body when the document holds bytes, none when it is empty.
        /// </summary>
        public ICollection<object> Bodies
        {
            get { return new FileInfo(document.ContentFile).Length > 0 ? new object[] { document.ContentFile } : new object[0]; }
        }

        public ICollection<object> Curves
        {
            get { return new object[0]; }
        }

        public IEnumerable<Component> Components
        {
            get { return new Component[0]; }
        }

        /// <summary>
        /// Writes the document's bytes: with no geometry kernel there is nothing to convert.
        /// </summary>
        public void Export(PartExportFormat format, string path, bool overwrite, ExportOptions options)
        {
            File.Copy(document.ContentFile, path, overwrite);
        }
    }

    public class Component
    {
        public IPart Content
        {
            get { return null; }
        }
    }

    public class CustomProperty
    {
        internal CustomProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }

        /// <summary>
        /// Adds the property to the document, or replaces the one of the same name.
        /// </summary>
        public static CustomProperty Create(Document document, string name, object value)
        {
            string folder = Directory.CreateDirectory(IOPath.Combine(document.Folder, "properties")).FullName;
            File.WriteAllText(IOPath.Combine(folder, name), Convert.ToString(value));
            return new CustomProperty(name, value);
        }
    }
}
