// Stand-in for the CAM host's NET-Hook API: its file, dialog, prompt and graphics managers.
// The current part is held in memory as the bytes of the file it was opened from; dialogs and the
// prompt line are written to the console.
using System;
using System.IO;

namespace Mastercam.IO
{
    public static class FileManager
    {
        private static byte[] currentPart = new byte[0];

        public static string CurrentFileName { get; set; }

        /// <summary>
        /// Reads the file as the current part; false when it does not exist.
        /// </summary>
        public static bool Open(bool prompt, string fileName, bool fitScreen)
        {
            if (!File.Exists(fileName))
                return false;
            currentPart = File.ReadAllBytes(fileName);
            CurrentFileName = fileName;
            return true;
        }

        /// <summary>
        /// Writes the current part to the file.
        /// </summary>
        public static bool SaveAs(string fileName)
        {
            File.WriteAllBytes(fileName, currentPart);
            return true;
        }
    }

    public static class DialogManager
    {
        public static void Error(string message, string title)
        {
            Console.WriteLine("[{0}] {1}", title, message);
        }
    }

    public static class PromptManager
    {
        public static void WriteString(string message)
        {
            Console.WriteLine("prompt: " + message);
        }

        /// <summary>
        /// A console has no prompt line to clear.
        /// </summary>
        public static void Clear()
        {
        }
    }

    public static class GraphicsManager
    {
        /// <summary>
        /// There is no graphics window to fit.
        /// </summary>
        public static void FitScreen()
        {
        }
    }
}
