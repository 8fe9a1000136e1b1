// Stand-in for the CAM host's NET-Hook API: the return codes and events it passes to a plug-in.
namespace Mastercam.App.Types
{
    public enum MCamReturn
    {
        NoErrors,
        UnableToPerformRegeneratableCommand,
    }

    public enum MCamEvent
    {
        PartClosed,
    }
}
