// Stand-in for the CAD program and its API (SpaceClaim.Api.V9). The program itself can't run here:
// a running session is a folder under SPACECLAIM_SESSIONS (default <temp>/SpaceClaimSessions), so it
// outlives the caller's AppDomain and process as a running program would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SpaceClaim.Api.V9
{
    public static class Api
    {
        public static Session Session { get; private set; }

        /// <summary>
        /// Nothing to load: the stand-in's sessions are folders.
        /// </summary>
        public static void Initialize()
        {
        }

        public static void AttachToSession(Session session)
        {
            Session = session;
        }
    }

    public class Session
    {
        private Session(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; }

        private static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("SPACECLAIM_SESSIONS");
                return String.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "SpaceClaimSessions") : root;
            }
        }

        /// <summary>
        /// The attached session; the API can't be used without one.
        /// </summary>
        internal static Session Attached
        {
            get
            {
                if (Api.Session == null)
                    throw new InvalidOperationException("No session is attached.");
                return Api.Session;
            }
        }

        public static IEnumerable<Session> GetSessions()
        {
            if (!Directory.Exists(Root))
                return new Session[0];
            return Directory.GetDirectories(Root).OrderBy(folder => folder).Select(folder => new Session(folder)).ToArray();
        }

        public static Session Start(int timeout)
        {
            return new Session(Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName);
        }
    }

    /// <summary>
    /// CloseDocument closes the active window's document; SetIncubatorOption and
    /// ResetIncubatorOption set and clear the named option in the session. Other names are unknown.
    /// </summary>
    public class Command
    {
        private readonly string name;

        private Command(string name)
        {
            this.name = name;
        }

        public static Command GetCommand(string name)
        {
            if (name == "CloseDocument" || name == "SetIncubatorOption" || name == "ResetIncubatorOption")
                return new Command(name);
            return null;
        }

        public static void ExecuteTask(string taskName, Task task)
        {
            task.Action();
        }

        public void Execute()
        {
            if (name != "CloseDocument")
                throw new InvalidOperationException(name + " needs data.");
            Window window = Window.ActiveWindow;
            if (window != null)
                window.Close();
        }

        public void ExecuteWithData(string data)
        {
            string option = Path.Combine(Session.Attached.Folder, "options", data);
            if (name == "SetIncubatorOption")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(option));
                File.WriteAllText(option, "");
            }
            else if (name == "ResetIncubatorOption")
                File.Delete(option);
            else
                throw new InvalidOperationException(name + " takes no data.");
        }
    }

    public class Task
    {
        public Task(Action action)
        {
            Action = action;
        }

        internal Action Action { get; }
    }

    public static class Application
    {
        public static UserOptions UserOptions { get; } = new UserOptions();
    }

    public class UserOptions
    {
        public ImportOptions Import { get; } = new ImportOptions();
    }

    public class ImportOptions
    {
        public bool UseMatchingDocuments { get; set; } = true;
    }

    public class ExportOptions
    {
    }

    public enum PartExportFormat
    {
        AcisText,
        AcisBinary,
        ParasolidBinary,
        ParasolidText,
        Rhino,
        Step,
    }
}

namespace SpaceClaim.Api.V9.Geometry
{
    /// <summary>
    /// Empty: only named by a using alias.
    /// </summary>
    public class Line
    {
    }

    /// <summary>
    /// Empty: only named by a using alias.
    /// </summary>
    public class Point
    {
    }
}
