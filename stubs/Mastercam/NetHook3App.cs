// Stand-in for the CAM host's NET-Hook API: the base class the host loads a plug-in through.
// The host itself can't run here; example/ plays its part.
using Mastercam.App.Types;

namespace Mastercam.App
{
    public class NetHook3App
    {
        public virtual MCamReturn Init(int param)
        {
            return MCamReturn.NoErrors;
        }

        public virtual MCamReturn Run(int param)
        {
            return MCamReturn.NoErrors;
        }

        public virtual MCamReturn Close(int param)
        {
            return MCamReturn.NoErrors;
        }

        public virtual MCamReturn Notify(MCamEvent eventFlag)
        {
            return MCamReturn.NoErrors;
        }
    }
}
