using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// This is used to identify queries coming form Elteno
    /// </summary>
    internal sealed class RedshiftQueryTag
    {
        /// <summary>
        /// The version is inserted into the tag text exactly as given.
        /// </summary>
        public RedshiftQueryTag(string versionNumber)
        {
            VersionNumber = versionNumber;
        }

        public string VersionNumber { get; }

        public const string PartnerName = "TIBCO Elteno";

        public override string ToString()
        {
            // Produces a SQL block comment, so the server ignores it while it still appears in
            // query logs.
            return $"/* {PartnerName} -v {VersionNumber} */";
        }
    }
}
