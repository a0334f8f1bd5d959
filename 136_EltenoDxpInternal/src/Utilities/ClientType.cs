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
        EltenoNetPacked,
        /// <summary>The web client: another name of <see cref="Web"/>.</summary>
        AnalyticsClient = Web,
        /// <summary>The server: another name of <see cref="Server"/>.</summary>
        AnalyticsServer = Server,
        /// <summary>The statistics services client.</summary>
        Statistics = 11,
        /// <summary>The administration console client.</summary>
        Admin = 12
    }
}
