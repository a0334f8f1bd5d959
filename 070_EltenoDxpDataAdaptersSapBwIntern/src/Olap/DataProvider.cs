/*
 * Defines the abstract base for a backend that answers OLAP requests. Subclasses implement the
 * connection, catalog, cube, metadata, MDX and hierarchy operations, many of which return a
 * Response and take a CancellationToken. The constructor reads four environment variables once and
 * exposes them as protected read-only settings: empty values become null, and the two numeric ones
 * are kept only when they parse as integers. Two static helpers are shared with subclasses: one
 * wraps an error code in an ErrorResponse, and the other picks a hierarchy's all member from two
 * candidates.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap {
    using System;
    using System.Globalization;
    using System.Threading;
    using System.Text.RegularExpressions;
    using Elteno.Dxp.Data.Adapters.SapBw.Internal.Properties;
    using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;


    internal abstract class DataProvider
    {
        /// <summary>
        /// Names of the environment variables read by the constructor; only these four are
        /// consulted.
        /// </summary>
        private const string EltenoSncLib = "ELTENO_SNC_LIB";
        private const string EltenoMsserv = "ELTENO_RFC_MSSERV";
        private const string EltenoSncQop = "ELTENO_SNC_QOP";
        private const string EltenoRfcTrace = "ELTENO_RFC_TRACE";

        protected DataProvider()
        {
            this.EltenoSncLibPath = Environment.GetEnvironmentVariable(EltenoSncLib);
            // An empty variable is treated the same as an unset one, so subclasses only have to
            // test for null.
            if (this.EltenoSncLibPath != null && this.EltenoSncLibPath.Length == 0)
            {
                this.EltenoSncLibPath = null;
            }

            this.EltenoMessageServer = Environment.GetEnvironmentVariable(EltenoMsserv);
            if (this.EltenoMessageServer != null && this.EltenoMessageServer.Length == 0)
            {
                this.EltenoMessageServer = null;
            }

            // An unset variable becomes an empty string, which fails TryParse and yields null.
            // NumberStyles.Integer allows surrounding whitespace and a sign, so " 8 " is stored as
            // "8", "-1" is kept, and "abc" or a value too large for int becomes null. The parsed
            // int is discarded and only the trimmed text is kept.
            string qop = Environment.GetEnvironmentVariable(EltenoSncQop) ?? string.Empty;
            int qopValue;
            this.EltenoSncQualityOfService =
                int.TryParse(qop, NumberStyles.Integer, CultureInfo.InvariantCulture, out qopValue)
                    ? qop.Trim()
                    : null;

            // Same rule as the quality of service value: keep the trimmed text only when it parses
            // as an int, otherwise null.
            string trace = Environment.GetEnvironmentVariable(EltenoRfcTrace) ?? string.Empty;
            int traceValue;
            this.EltenoRfcTraceLevel =
                int.TryParse(trace, NumberStyles.Integer, CultureInfo.InvariantCulture, out traceValue)
                    ? trace.Trim()
                    : null;
        }

        internal abstract string ApiVersion { get; }

        internal abstract string EnvironmentReportAddendum { get; }

        protected string EltenoSncLibPath { get; private set; }

        protected string EltenoMessageServer { get; private set; }

        protected string EltenoSncQualityOfService { get; private set; }

        protected string EltenoRfcTraceLevel { get; private set; }

        internal abstract bool Initialize();

        internal abstract void CacheMetadata(CacheMetadataRequest request);

        internal abstract void SettingsDefined(SettingsDefinedRequest request);

        /// <summary>
        /// Sets the log method used by the service.
        /// </summary>
        /// <param name="logMethod">The log method to use.</param>
        /// <remarks>If 'logMethod' is '<see cref="LogMethod.Odbo"/>' this
        /// method must return false otherwise the process will crash.
        /// For all other implementations throwing an exception will crash the process.
        /// </remarks>
        /// <returns>Returns true if the log method could be set, else
        /// false e.g. when trying to log using RFC on an old NWRFC/non-supported
        /// version.
        /// </returns>
        internal abstract bool SetLogMethod(LogMethod logMethod);

        internal abstract Response ConfigureLogging(ConfigureLoggingRequest request);

        internal abstract Response IsApiInstalled();

        internal abstract Response OpenConnection(OpenApplicationServerConnectionRequest request, CancellationToken cancellationToken);

        internal abstract Response OpenConnection(OpenLoadBalancedConnectionRequest request, CancellationToken cancellationToken);

        internal abstract void DropConnection(long connectionHandle);

        internal abstract Response ListCatalogs(ListCatalogsRequest request, CancellationToken cancellationToken);

        internal abstract Response ListCubes(ListCubesRequest request, CancellationToken cancellationToken);

        internal abstract Response LoadMetadata(LoadMetadataRequest request, CancellationToken cancellationToken);

        internal abstract Response ExecuteMdxQuery(ExecuteMdxQueryRequest request, CancellationToken cancellationToken);

        internal abstract Response LoadHierarchyMembers(
            LoadHierarchyMembersRequest request,
            CancellationToken cancellationToken);

        internal abstract Response LoadHierarchyMemberChildren(
            LoadHierarchyMemberChildrenRequest request,
            CancellationToken cancellationToken);

        internal abstract Response MemberValidation(MemberValidationRequest request, CancellationToken cancellationToken);

        internal abstract Response DetermineHierarchyAllMember(
            DetermineHierarchyAllMemberRequest request,
            CancellationToken cancellationToken);

        internal abstract Response ContainsCube(ContainsCubeRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// Formats the InternalError resource with the code in the current culture, so the message
        /// text follows the UI locale.
        /// </summary>
        protected static ErrorResponse CreateInternalErrorResponse(int errorCode)
        {
            return new ErrorResponse(string.Format(CultureInfo.CurrentCulture, Resources.InternalError, errorCode));
        }

        protected static string DetermineAllMember(string member, string anotherMember)
        {
            // Matches names ending in ".[REST_H" followed by anything up to a closing bracket,
            // ignoring case. If member matches, anotherMember is returned, even when both match.
            // If only anotherMember matches, member is returned, and if neither matches the result
            // is null. For example, member "[X].[REST_H1]" and anotherMember "[X].[ALL]" give
            // "[X].[ALL]".
            var regex = new Regex(@"\.\[REST_H.*\]$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            // Microsoft ODBO presents the "second" member, which is normally the member of
            // the hierarchy with the lowest level information.
            return !regex.IsMatch(member) ? (!regex.IsMatch(anotherMember) ? null : member) : anotherMember;
        }
    }
}
