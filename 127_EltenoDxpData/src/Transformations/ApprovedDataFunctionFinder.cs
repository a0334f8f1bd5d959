using System.Linq;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ScriptTrust;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// Finder of approved data functions, which are functions that exist somewhere in the document.
    /// Approved here means that one of the definitions with the exact same body has been allowed to
    /// run by the user.
    /// </summary>
    internal class ApprovedDataFunctionFinder
    {
        private readonly IDataFunctionsFinder document;
        private readonly IDataFunctionsFinder pinnedFunctionDefinitions;

        /// <summary>
        /// The document finder may be null, but the pinned definitions are used unconditionally.
        /// </summary>
        internal ApprovedDataFunctionFinder(IDataFunctionsFinder document, PinnedFunctionDefinitions pinnedFunctionDefinitions)
        {
            this.document = document;
            this.pinnedFunctionDefinitions = pinnedFunctionDefinitions;
        }

        /// <summary>
        /// True when any definition with the same hash as dfd, either in the document or in the
        /// pinned definitions, has been approved by the current user.
        /// </summary>
        public bool IsApprovedAnywhere(DataFunctionDefinition dfd)
        {
            // Check document functions first, as it is the most likely candidate, as most functions will be defined
            // in the expressions or inside columns. It could also be that the environment relies on one PFD for the document
            // and that an alternative PFD is added by the author to make the MachineWideVerificator accept PFDs in general,
            // so that the next time a environment relies on another PFD the document will again not run.
            if (this.document != null)
            {
                var hashMatches = this.document.GetDefinitionsWithSameHash(dfd);
                if (hashMatches.Any(otherDfd => otherDfd.IsApprovedByCurrentUser()))
                {
                    return true;
                }
            }

            // Expressions declared in the pfd, goes last yet not least (Last as that is the most special case type of function we look for in this file)
            var pfdMatches = this.pinnedFunctionDefinitions.GetDefinitionsWithSameHash(dfd);
            return pfdMatches.Any(otherDfd => otherDfd.IsApprovedByCurrentUser());
        }
    }
}
