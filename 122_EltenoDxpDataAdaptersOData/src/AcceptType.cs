namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// The format that the adapter asks the OData service to answer in.
    /// </summary>
    internal enum AcceptType
    {
        /// <summary>Not known yet; found out when the connection is opened.</summary>
        Unspecified = 0,

        /// <summary>Atom (XML).</summary>
        Xml = 1,

        /// <summary>JSON.</summary>
        JSon = 2,
    }
}
