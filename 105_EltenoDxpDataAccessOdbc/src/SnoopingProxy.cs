/*
 * Wraps an info provider, forwards each query unchanged and records every result, defined or not,
 * keyed by info type.
 */
namespace Elteno.Dxp.Data.Access.Odbc
{
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Access.Odbc.Info;

    internal class SnoopingProxy : IInfoProvider
    {
        private readonly IInfoProvider source;

        /// <summary>
        /// One map per value type; a repeated query overwrites the earlier entry through the
        /// indexer instead of throwing.
        /// </summary>
        private readonly Dictionary<InfoType, Optional<string>> stringValues = new Dictionary<InfoType, Optional<string>>();

        private readonly Dictionary<InfoType, Optional<int>> intValues = new Dictionary<InfoType, Optional<int>>();

        private readonly Dictionary<InfoType, Optional<bool>> boolValues = new Dictionary<InfoType, Optional<bool>>();

        public SnoopingProxy(IInfoProvider source)
        {
            this.source = source;
        }

        public Optional<bool> GetInfoBool(InfoType infotype)
        {
            // The source is asked every time; a recorded value is never returned in place of a new
            // query.
            var result = this.source.GetInfoBool(infotype);
            this.boolValues[infotype] = result;
            return result;
        }

        public Optional<int> GetInfoInt(InfoType infotype)
        {
            var result = this.source.GetInfoInt(infotype);
            this.intValues[infotype] = result;
            return result;
        }

        public Optional<string> GetInfoString(InfoType infotype)
        {
            var result = this.source.GetInfoString(infotype);
            this.stringValues[infotype] = result;
            return result;
        }
    }
}
