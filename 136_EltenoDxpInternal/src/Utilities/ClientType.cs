namespace Elteno.Dxp.Internal.Utilities
{
    /// <summary>
    /// The kind of client the process runs as; set once at start-up through
    /// ProductConstants.ClientType. NotYetDetermined, the default, holds until then.
    /// </summary>
    internal enum ClientType
    {
        NotYetDetermined,
        Client,
        DesktopClient,
        Player,
        Web,
        WebPlayer,
        Server,
        AutomationServices,
        TestHarness,
        EltenoDesktop,
        EltenoNetPacked
    }
}
