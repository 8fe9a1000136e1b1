using System;
using System.Threading;
using Mastercam.App.Types;
using Mastercam.IO;
using MastercamSpaceClaimPlugIn;
using SpaceClaimAddInBridge;
using SpaceClaimPlugInBase;

namespace Example
{
    /// <summary>
    /// Does the CAM host's part for the plug-in, one typed command a line, and calls the bridge
    /// library as its callers do: open FILE, save FILE, import, export, sc-open FILE, sc-saveas, quit.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var plugIn = new MainFrontEnd();
            Console.WriteLine("Init: " + plugIn.Init(0));
            Console.WriteLine("Run: " + plugIn.Run(0));

            bool partOpen = false;
            bool exported = false;
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string file = words.Length > 1 ? words[1] : null;
                switch (words[0])
                {
                    case "open":
                        if (partOpen)
                            Console.WriteLine("Notify: " + plugIn.Notify(MCamEvent.PartClosed));
                        partOpen = FileManager.Open(false, file, true);
                        Console.WriteLine("Open: " + partOpen);
                        break;
                    case "save":
                        Console.WriteLine("SaveAs: " + FileManager.SaveAs(file));
                        break;
                    case "import":
                        MCamReturn imported = plugIn.Import(0);
                        partOpen |= imported == MCamReturn.NoErrors;
                        Console.WriteLine("Import: " + imported);
                        break;
                    case "export":
                        MCamReturn started = plugIn.Export(0);
                        exported |= started == MCamReturn.NoErrors;
                        Console.WriteLine("Export: " + started);
                        break;
                    case "sc-open":
                        CallBridge(bridge => Console.WriteLine("ImportToSpaceClaim: " + bridge.ImportToSpaceClaim(file)));
                        break;
                    case "sc-saveas":
                        CallBridge(bridge =>
                        {
                            string saved;
                            bridge.SaveAsFromSpaceClaim(false, out saved);
                            Console.WriteLine(saved == null ? "Nothing was saved." : "Saved: " + saved);
                        });
                        break;
                    default:
                        Console.WriteLine("Commands: open FILE, save FILE, import, export, sc-open FILE, sc-saveas, quit");
                        break;
                }
            }

            // Export returns before its work item has taken the gate: give it the time to take it,
            // then wait until it is released.
            if (exported)
                SpinWait.SpinUntil(() => AddInGateKeeper.Busy, 1000);
            SpinWait.SpinUntil(() => !AddInGateKeeper.Busy);
            Console.WriteLine("Close: " + plugIn.Close(0));
        }

        /// <summary>
        /// Creates the bridge in its own domain, attaches it to a session (starting one when none
        /// runs), makes the call and unloads the domain.
        /// </summary>
        private static void CallBridge(Action<AddInBridge> call)
        {
            AddInBridge bridge = AppDomainHelper.CreateTypeInNewDomain<AddInBridge>("Example AddInBridge");
            using (new AppDomainWrapper(bridge.AppDomain))
            {
                try
                {
                    bridge.AttachToSpaceClaim(true);
                    call(bridge);
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                }
            }
        }
    }
}
