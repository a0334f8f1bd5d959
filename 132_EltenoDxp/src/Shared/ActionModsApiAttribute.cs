using System;
using System.Reflection;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Shared
{
    /// <summary>
    /// <para>
    /// Attach an ActionModApi to approve a member to be callable from a modification when reviewing
    /// mods. That is, add "[ActionModApi]" to the line above a method declaration.
    /// </para>
    ///
    /// <para>
    /// If an attribute has ExtensionMethod = true then it will be treated as an extension
    /// method and generate boilerplate code suitable for approving instance members. This
    /// avoids the need to cast instances into generic types to call such methods (e.g. from
    /// DataTableBase to Table). Not applicable for static members.
    /// </para>
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ActionModsApiAttribute : Attribute
    {
        /// <summary>
        /// Lowest mod API version string; it is parsed as a Version, so it must keep the
        /// major.minor form.
        /// </summary>
        public const string ApiStart = "2.0";

        public enum TransactionMode
        {
            /// <summary>
            /// Default, code invocation with any or no wrapping transaction.
            /// </summary>
            Any,

            /// <summary>
            /// Calls to this API requires a  wrapping transaction, at least in the conceptual code path the API is used in.
            /// </summary>
            OnlyWithWrappingTransaction,

            /// <summary>
            /// Calls to this API are not allowed inside a wrapping transaction, but can be called without any wrapping transaction.
            /// Primarily useful for APIs that would attempt to open a wrapping transaction automatically.
            /// </summary>
            OnlyWithoutWrappingTransaction
        }

        /// <summary>
        /// Version and removedVersion must be parseable by System.Version, or IsApproved throws on
        /// first use.
        /// </summary>
        public ActionModsApiAttribute(  string version,
                                        ActionModsApproval actionModsApproval,
                                        ActionModCapability capability = ActionModCapability.Basic,
                                        string approvalInfo = null,
                                        bool extensionMethod = false,
                                        string emitAsName = null,
                                        TransactionMode transactionMode = TransactionMode.Any,
                                        string overrideReturnType = null,
                                        bool skipDtsEmit = false,
                                        string removedVersion = null)
        {
            Version = version;
            Capability = capability;
            ActionModsApproval = actionModsApproval;
            ApprovalInfo = approvalInfo;
            ExtensionMethod = extensionMethod;
            EmitAsName = emitAsName;
            RequiredTransactionMode = transactionMode;
            OverrideReturnType = overrideReturnType;
            SkipDtsEmit = skipDtsEmit;
            RemovedVersion = removedVersion;
        }

        /// <summary>
        /// Gets the modification API version that the approval is for. Presumably
        /// derived from attribute version, e.g., 2.0.
        /// </summary>
        internal string Version { get; }

        /// <summary>
        /// Gets a value indicating whether calls should be emitted as extension method calls in
        /// the action API.
        /// </summary>
        internal bool ExtensionMethod { get; }

        /// <summary>
        /// Gets the action API capability required to use the API. A generic approval that
        /// doesn't require any specific capability is the lowest capability.
        /// </summary>
        internal ActionModCapability Capability { get; }

        /// <summary>
        /// Gets optional human readable approval information.
        /// </summary>
        private string ApprovalInfo { get; }

        /// <summary>
        /// Gets the reason why an action API is not available (even thought it's there in
        /// the artifact.)
        /// </summary>
        internal ActionModsApproval ActionModsApproval { get; }

        /// <summary>
        /// Gets an optional name that the member name should be emitted into the action API as.
        /// </summary>
        internal string EmitAsName { get; }

        /// <summary>
        /// Gets a value indicating if the API calls can happen with any transaction or not.
        /// </summary>
        public TransactionMode RequiredTransactionMode { get; }

        /// <summary>
        /// Gets an optional return type that is applied to the action API the member is emitted into.
        /// </summary>
        public string OverrideReturnType { get; }

        /// <summary>
        /// Gets a value indicating whether the 'mods.d.ts' should not include this API.
        /// </summary>
        public bool SkipDtsEmit { get; }

        /// <summary>
        /// Gets the modification API version from which the approval is no longer valid. Presumably
        /// derived from attribute removedVersion, e.g., 2.0. Can be empty/null if no information is available.
        /// </summary>
        public string RemovedVersion { get; }

        /// <summary>
        /// Check if an API/member is approved to be called in a modfile with the specified mod API version.
        /// </summary>
        /// <remarks>
        /// This method doesn't check reflection member information.
        /// </remarks>
        public bool IsApproved(Version modApiVersion)
        {
            // Decides only from approval status and version range; capability is checked in the
            // other overload.
            switch (ActionModsApproval)
            {
                case ActionModsApproval.Removed:
                    // A Removed approval without an end version cannot give a range, so it is
                    // treated as a declaration error.
                    if (String.IsNullOrEmpty(RemovedVersion))
                    {
                        throw new InvalidOperationException($"Expected {nameof(RemovedVersion)} to be defined for API with {ActionModsApproval} approval");
                    }
                    var parsedVersion = new Version(Version);
                    var parsedRemovedVersion = new Version(RemovedVersion);
                    // Half-open range: with Version 2.0 and RemovedVersion 2.3, mod versions 2.0
                    // to 2.2.x pass and 2.3 fails.
                    return modApiVersion >= parsedVersion && modApiVersion < parsedRemovedVersion;
                case ActionModsApproval.Rejected:
                case ActionModsApproval.NotApplicable:
                case ActionModsApproval.BaseTypeBlackListed:
                case ActionModsApproval.AutoRejectedBlackList:
                case ActionModsApproval.Investigate:
                    // These statuses never approve, whatever the mod version.
                    return false;
                case ActionModsApproval.Approved:
                case ActionModsApproval.AutoApprovedType:
                case ActionModsApproval.AutoApprovedSerialization:
                    var parsed = new Version(Version);
                    return modApiVersion >= parsed;
                default:
                    // Reached when an ActionModsApproval value is added without a case here, so
                    // new values fail loudly.
                    throw new ArgumentOutOfRangeException(nameof(ActionModsApproval), ActionModsApproval, "Unknown approval status.");
            }
        }

        /// <summary>
        /// Check if an API/member is valid to use in a modfile with the specified mod API version and capability (Action API).
        /// An optional list of approval errors can be provided, which will be appended with the invalid versions reflection
        /// member, and its valid <see cref="Version"/> and <see cref="RemovedVersion"/>.
        /// 
        /// Check <see cref="ActionModCapability"/> to see the corresponding Action API.
        /// </summary>
        /// <param name="mi">The member to check, for appending in approval errors.</param>
        /// <param name="modApiVersion">The mod API version to check.</param>
        /// <param name="modDeclaredCapability">The mod used or required Action API capability.</param>
        /// <param name="approvalErrors">Potential approval errors.</param>
        public bool IsApproved(MemberInfo mi, Version modApiVersion, int modDeclaredCapability, System.Collections.Generic.List<(MemberInfo, (Version validFrom, Version removedIn), int requiredCapability)> approvalErrors = null)
        {
            // Checked here because the Version comparison operators accept null and would silently
            // return false.
            if (modApiVersion == null) throw new ArgumentNullException(nameof(modApiVersion));
            // Errors are recorded only when status approves but version or capability fails; a
            // rejected status adds nothing to approvalErrors.
            return IsApproved(modApiVersion) && IsValidInModApiVersion();

            bool IsValidInModApiVersion()
            {
                // Check if the API was added in a version equal to, or less than, the mod version.
                var apiAddedInModApiVersion = System.Version.Parse(Version) <= modApiVersion;
                // Capabilities are bit flags: any shared bit counts, e.g. a mod declaring 0b011
                // meets a requirement of 0b010.
                var capabilityMatches = HasRequiredCapability(modDeclaredCapability);
                var approved = apiAddedInModApiVersion && capabilityMatches;
                if (approved)
                {
                    return true;
                }

                var validFrom = System.Version.Parse(Version);
                // RemovedVersion may be empty, so the recorded removal version is null in that
                // case.
                var removedAt = string.IsNullOrEmpty(RemovedVersion) ? null : System.Version.Parse(RemovedVersion);
                approvalErrors?.Add((mi, (validFrom, removedAt), (int)Capability));
                return false;
            }
        }

        bool HasRequiredCapability(int modDeclaredCapability)
        {
            var requiredCapability = (int)Capability;
            // A requirement of 0 can never be met, since no declared value shares a bit with it.
            return (modDeclaredCapability & requiredCapability) != 0;
        }
    }
}
