/*
 * Lists the exchange formats for moving geometry into or out of SpaceClaim.
 */
namespace SpaceClaimAddInBridge
{
    public enum ExportFormat
    {
        AcisText,
        AcisBinary,
        ParasolidBinary,
        ParasolidText,
        Rhino,
        STEP,
        IGES,
        None,
    }
}
