/*
 * Fetches the members of a variable's hierarchy from SAP BW over an adapter connection and keeps
 * lists of them in memory, keyed by identifier. The static RetrieveVariableMembers pair loads
 * either the whole hierarchy or the children of one parent and turns the regular members into
 * MemberInfo objects. It returns null on success or the connection's error. An instance gathers
 * such lists through AddVariableMembers, drops them through RemoveVariableMembers and hands them
 * back through GetVariableMembers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SapBw.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// Holds information about variable members extracted from MDX query.
    /// </summary>
    internal sealed class VariableMembersContainer
    {
        /// <summary>
        /// Writes always use HierarchyUniqueIdentifier. The dimension lookup in GetVariableMembers
        /// therefore only matches when some variable's hierarchy identifier equals that dimension
        /// identifier.
        /// </summary>
        private readonly Dictionary<string, List<MemberInfo>> membersMap = new Dictionary<string, List<MemberInfo>>();
        private static readonly ILog Logger = LogManager.GetLogger(typeof(VariableMembersContainer));

        /// <summary>
        /// Opens a connection through the data source link and runs the connection overload inside
        /// the delegate. result and error are captured locals that the delegate sets; they are read
        /// after ExecuteWithConnection returns.
        /// </summary>
        public static DataAdapterMethodError RetrieveVariableMembers(IDataSourceLinkExecutionContext dataSourceLink, VariableDefinition variable, bool loadAll, string? parent, CancellationToken cancellationToken, out IList<MemberInfo> variableMembers)
        {
            IList<MemberInfo>? result = null;
            DataAdapterMethodError? error = null;
            dataSourceLink.ExecuteWithConnection<SapBwAdapterConnection>(CancellationToken.None, delegate(SapBwAdapterConnection connection)
                {
                    error = RetrieveVariableMembers(connection, variable, loadAll, parent, cancellationToken, out result);
                });
            variableMembers = result!;
            return error!;
        }

        /// <summary>
        /// With loadAll set, asks for every member of the hierarchy; otherwise it asks only for the
        /// children of parent, and a null parent is logged as the root. Whenever an error is
        /// returned, result is an empty list.
        /// </summary>
        public static DataAdapterMethodError RetrieveVariableMembers(SapBwAdapterConnection adapterConnection, VariableDefinition variable, bool loadAll, string parent, CancellationToken cancellationToken, out IList<MemberInfo> result)
        {
            result = new List<MemberInfo>();

            IList<MemberData> memberDataList;
            string databaseName = adapterConnection.ConnectionSettings.DatabaseName;
            string cubeName = adapterConnection.ConnectionSettings.CubeName;
            DataAdapterMethodError loadResult;

            // Created only when debug logging is on, so every later use goes through the
            // null-conditional operator.
            SapBwDebugLogger? debugLogger = null;
            if (loadAll)
            {
                if (Logger.IsDebugEnabled)
                {
                    var msg = string.Format(CultureInfo.InvariantCulture, "Loading all members for hierarchy {0} for variable {1} in query {2} in catalog {3}",
                        variable.HierarchyUniqueIdentifier, variable.Caption, cubeName, databaseName);
                    debugLogger = new SapBwDebugLogger(Logger, msg);
                }
                loadResult = adapterConnection.LoadAllHierarchyMembers(databaseName, cubeName, variable.HierarchyUniqueIdentifier, cancellationToken, out memberDataList);
            }
            else
            {
                if (Logger.IsDebugEnabled)
                {
                    var msg = string.Format(CultureInfo.InvariantCulture, "Loading children of {0} in hierarchy {1} for variable {2} in query {3} in catalog {4}",
                        parent ?? "<<root>>", variable.HierarchyUniqueIdentifier, variable.Caption, cubeName, databaseName);
                    debugLogger = new SapBwDebugLogger(Logger, msg);
                }
                loadResult = adapterConnection.LoadMemberChildren(databaseName, cubeName, variable.HierarchyUniqueIdentifier, parent, cancellationToken, out memberDataList);
            }

            // A non-null load result is the error. It is logged as a failure and passed back
            // unchanged, leaving result empty.
            if (loadResult != null)
            {
                debugLogger?.LogFailure(Logger, new InvalidOperationException(loadResult.GetDetailedError()));
                return loadResult!;
            }

            const int indentSize = 2;
            foreach (var member in memberDataList)
            {
                // Only regular members become MemberInfo objects; every other member type is
                // skipped.
                if (member.MemberType == (int)AdomdMemberType.Regular)
                {
                    // For mandatory variables a member captioned "#" is left out.
                    if (member.Caption == "#" && variable.VariableEntryType == VariableEntryType.Mandatory)
                        continue;

                    // The fourth argument is true when the member reports children or its unique
                    // name contains "[REST_H". Such nodes are flagged even with a children
                    // cardinality of zero.
                    result.Add(new MemberInfo(member.UniqueName,
                        member.Caption,
                        member.ParentUniqueName,
                        member.ChildrenCardinality > 0 || IsLikelyNotAssignedNode(member.UniqueName)));
                }
            }

            debugLogger?.LogSuccess(Logger);

            // Null signals success to both callers.
            return null!;
        }

        /// <summary>
        /// Appends to any list already stored for the hierarchy rather than replacing it, so adding
        /// the same members twice stores them twice.
        /// </summary>
        public void AddVariableMembers(VariableDefinition variable, IEnumerable<MemberInfo> members)
        {
            if (!membersMap.TryGetValue(variable.HierarchyUniqueIdentifier, out var memberList))
            {
                membersMap[variable.HierarchyUniqueIdentifier] = memberList = new List<MemberInfo>();
            }
            memberList.AddRange(members);
        }

        /// <summary>
        /// Removes the whole list for the variable's hierarchy; if none is stored, nothing happens.
        /// </summary>
        public void RemoveVariableMembers(VariableDefinition variable)
        {
            membersMap.Remove(variable.HierarchyUniqueIdentifier);
        }

        /// <summary>
        /// Looks first under the hierarchy identifier. If nothing, or an empty list, is stored
        /// there, it retries under the dimension identifier; if that also fails, it returns a new
        /// empty list. A found list is the stored object itself, so changes the caller makes to it
        /// change the container.
        /// </summary>
        public IList<MemberInfo> GetVariableMembers(VariableDefinition variable)
        {
            SapBwDebugLogger? debugLogger = null;
            if (Logger.IsDebugEnabled)
            {
                var msg = string.Format(CultureInfo.InvariantCulture, "Extracting members for variable {0} from hierarchy {1}",
                    variable.UniqueIdentifier, variable.HierarchyUniqueIdentifier);
                debugLogger = new SapBwDebugLogger(Logger, msg);
            }
            if (!membersMap.TryGetValue(variable.HierarchyUniqueIdentifier, out var members) || !members.Any())
            {
                // Closes the first timing entry before a second logger is started for the
                // dimension lookup.
                debugLogger?.LogWithDuration(Logger, "no members found");
                if (Logger.IsDebugEnabled)
                {
                    var msg = string.Format(CultureInfo.InvariantCulture, "Extracting members for variable {0} from dimension {1}",
                        variable.UniqueIdentifier, variable.DimensionUniqueIdentifier);
                    debugLogger = new SapBwDebugLogger(Logger, msg);
                }
                membersMap.TryGetValue(variable.DimensionUniqueIdentifier, out members);
            }

            members = members ?? new List<MemberInfo>();

            debugLogger?.LogWithDuration(Logger, string.Format(CultureInfo.InvariantCulture, "{0} members", members.Count));

            return members;
        }

        private static bool IsLikelyNotAssignedNode(string uniqueIdentifier)
        {
            // Contains for case REST_H1, REST_H2 etc for SAP BW 7.x
            return uniqueIdentifier.Contains("[REST_H");
        }
    }
}
