/*
 * Connection kinds; ApplicationServer is first, so it is the default (0).
 */
namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal enum SapBwConnectionType
    {
        ApplicationServer,
        GroupServer
    }
}
