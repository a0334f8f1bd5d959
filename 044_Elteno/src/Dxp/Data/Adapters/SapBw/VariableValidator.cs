/*
 * Checks user-entered values of a SAP BW hierarchy variable against the server and returns the
 * matching members with their root-to-member paths. ValidateInternal resolves each parameter to
 * Value objects. Date variables are built locally; others go through two caches, one by unique
 * name and one by caption. These caches are either filled with the whole hierarchy up front or
 * filled member by member from server queries. The public methods then walk each found value up to
 * the root with GetPath and wrap it as a MemberVariableValue or PromptValue. The caches and the
 * completeness flag live on the instance, so later calls on one validator reuse what earlier calls
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// Validates specified dimension/hierarchy values.
    /// </summary>
    internal class VariableValidator
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(VariableValidator));
        private readonly SapBwVariableMetadata variable;
        private readonly SapBwAdapterConnection connection;
        /// <summary>
        /// Set only after the whole hierarchy is loaded. Once it is true, a cache miss means the
        /// value does not exist, and no server query is made.
        /// </summary>
        private bool cacheIsComplete;
        /// <summary>
        /// Both caches stay null until ValidateInternal creates them. LookupValues dereferences
        /// them, so it must only run after that has happened.
        /// </summary>
        private Dictionary<string, Value>? uniqueNameCache;
        private Dictionary<string, List<Value>>? captionCache;

        public VariableValidator(SapBwVariableMetadata variable, SapBwAdapterConnection connection)
        {
            this.variable = variable;
            this.connection = connection;
        }

        /// <summary>
        /// Wraps the single parameter in a one-entry dictionary under a fixed key and unwraps the
        /// list stored under that same key. On error the out list is empty.
        /// </summary>
        public DataAdapterMethodError ValidateMemberVariableValue(ValidationParameter parameter, CancellationToken cancellationToken, out IList<MemberVariableValue> result)
        {
            var parameters = new Dictionary<string, ValidationParameter>
            {
                {string.Empty, parameter}
            };
            var res = ValidateMemberVariableValues(parameters, cancellationToken, out var resultsAsDictionary);
            result = res != null ? new List<MemberVariableValue>() : resultsAsDictionary[string.Empty];

            return res;
        }

        /// <summary>
        /// All or nothing: if any path lookup fails, the partial result is cleared and only the
        /// error is returned. Each parameter key maps to the members found for it, which may be
        /// none.
        /// </summary>
        public DataAdapterMethodError ValidateMemberVariableValues(
            IDictionary<string, ValidationParameter> parameters,
            CancellationToken cancellationToken,
            out IDictionary<string, IList<MemberVariableValue>> result)
        {
            result = new Dictionary<string, IList<MemberVariableValue>>();
            IDictionary<string, IList<Value>> resultAsDictionary;

            var res = ValidateInternal(parameters, cancellationToken, out resultAsDictionary);
            if (res != null)
                return res;

            foreach (var item in resultAsDictionary)
            {
                var memberValueList = new List<MemberVariableValue>();
                foreach (var val in item.Value)
                {
                    var path = new List<string>();
                    res = GetPath(val, path, cancellationToken);
                    if (res != null)
                    {
                        result.Clear();
                        return res;
                    }

                    memberValueList.Add(new MemberVariableValue(val.UniqueName, val.Caption, path));
                }
                result[item.Key] = memberValueList;
            }

            return null;
        }

        /// <summary>
        /// Follows the same flow as ValidateMemberVariableValues, but each member becomes an
        /// immutable PromptValue. Its Value is the unique name, its DisplayName the caption and its
        /// Path the root-first path.
        /// </summary>
        public DataAdapterMethodError ValidatePromptValues(
        IDictionary<string, ValidationParameter> parameters,
        CancellationToken cancellationToken,
        out IDictionary<string, IList<PromptValue>> result)
        {
            result = new Dictionary<string, IList<PromptValue>>();
            IDictionary<string, IList<Value>> resultAsDictionary;

            var res = ValidateInternal(parameters, cancellationToken, out resultAsDictionary);
            if (res != null)
                return res;

            foreach (var item in resultAsDictionary)
            {
                var promptValueList = new List<PromptValue>();
                foreach (var val in item.Value)
                {
                    var promptvalue = new MutablePromptValue();
                    var path = new List<string>();
                    res = GetPath(val, path, cancellationToken);
                    if (res != null)
                    {
                        result.Clear();
                        return res;
                    }

                    promptvalue.Value = val.UniqueName;
                    promptvalue.DisplayName = val.Caption;
                    foreach (var member in path)
                    {
                        promptvalue.Path.Add(member);
                    }

                    promptValueList.Add(promptvalue.AsImmutable());
                }
                result[item.Key] = promptValueList;
            }

            return null;
        }

        /// <summary>
        /// Fills result with one list per parameter key. The first failing lookup clears result and
        /// its error is returned.
        /// </summary>
        private DataAdapterMethodError ValidateInternal(
            IDictionary<string, ValidationParameter> parameters,
            CancellationToken cancellationToken,
            out IDictionary<string, IList<Value>> result)
        {
            result = new Dictionary<string, IList<Value>>();

            // Date variables skip the server and leave the caches untouched. A parsable caption
            // becomes one level-1 member named [0DATE].[yyyyMMdd] under the parent [0DATE].[All];
            // an unparsable caption yields an empty list for that key.
            if (variable.DimensionUniqueIdentifier.Equals("[0DATE]", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var parameter in parameters)
                {
                    var values = new List<Value>();

                    if (Conversions.TryConvertDate(parameter.Value.MemberCaption, out var date, out _))
                    {
                        var dateString = date.ToString("yyyyMMdd", CultureInfo.CurrentCulture);
                        values.Add(new Value("[0DATE].[" + dateString + "]", parameter.Value.MemberCaption, 1, "[0DATE].[All]"));
                    }
                    result.Add(parameter.Key, values);
                }

                return null;
            }

            // The hierarchy is loaded in one go only for large batches against hierarchies of
            // known, bounded size. Otherwise the caches are created if missing and filled lazily
            // per lookup.
            if (ShouldLoadEntireHierarchy(parameters.Count))
            {
                Logger.DebugFormat(
                    "Validating {0} value(s) from '{1}' (cardinality={2}). Loading entire hierarchy up front.",
                    parameters.Count, variable.Caption, variable.HierarchyCardinality);
                DataAdapterMethodError res = LoadEntireHierarchy(cancellationToken);
                if (res != null)
                {
                    return res;
                }
            }
            else
            {
                Logger.DebugFormat(
                    "Validating {0} value(s) from '{1}' (cardinality={2}). Loading values one by one.",
                    parameters.Count, variable.Caption, variable.HierarchyCardinality);
                // Existing caches are kept, so values loaded on earlier calls are reused.
                uniqueNameCache = uniqueNameCache ?? new Dictionary<string, Value>();
                captionCache = captionCache ?? new Dictionary<string, List<Value>>();
            }

            foreach (var parameter in parameters)
            {
                DataAdapterMethodError res = LookupValues(parameter.Value, cancellationToken, out var values);
                if (res != null)
                {
                    result.Clear();
                    return res;
                }
                result.Add(parameter.Key, values);
            }

            return null;
        }

        /// <summary>
        /// Example: 60 values with a cardinality of 5,000 return true. 60 values with cardinality 0
        /// (unknown) or 200,000 return false, and so does any count of 50 or less.
        /// </summary>
        private bool ShouldLoadEntireHierarchy(int numValues)
        {
            const int limitNumValues = 50;
            const int limitHierarchyCardinality = 100000;
            bool cardinalityKnown = variable.HierarchyCardinality != 0;
            return numValues > limitNumValues && cardinalityKnown && variable.HierarchyCardinality < limitHierarchyCardinality;
        }

        /// <summary>
        /// Replaces both caches with the filtered hierarchy members, grouping members with equal
        /// captions into one list. ToDictionary throws if two members share a unique name. Marking
        /// the cache complete makes later misses final.
        /// </summary>
        private DataAdapterMethodError LoadEntireHierarchy(CancellationToken cancellationToken)
        {
            DataAdapterMethodError res = connection.LoadAllHierarchyMembers(
                connection.ConnectionSettings.DatabaseName,
                connection.ConnectionSettings.CubeName,
                variable.HierarchyUniqueIdentifier,
                cancellationToken,
                out IList<MemberData> members);
            if (res != null)
            {
                return res;
            }

            List<Value> createdValues = CreateValues(members, cancellationToken);
            uniqueNameCache = createdValues.ToDictionary(v => v.UniqueName);
            captionCache = createdValues.GroupBy(v => v.Caption).ToDictionary(g => g.Key, g => g.ToList());
            cacheIsComplete = true;
            return null;
        }

        /// <summary>
        /// Tries the unique-name cache, then the caption cache; a caption hit can return several
        /// members. On a miss it asks the server, unless the cache is complete, and caches whatever
        /// comes back. An empty answer adds nothing, so an unknown value is queried again on every
        /// lookup. With a complete cache, a miss yields an empty list and no error.
        /// </summary>
        private DataAdapterMethodError LookupValues(ValidationParameter parameter, CancellationToken cancellationToken, out List<Value> values)
        {
            if (parameter.MemberUniqueName != null && uniqueNameCache.TryGetValue(parameter.MemberUniqueName, out Value? value))
            {
                values = new List<Value> { value };
                return null;
            }

            if (parameter.MemberCaption != null && captionCache.TryGetValue(parameter.MemberCaption, out values))
            {
                return null;
            }

            // If cache not complete, query and add to our stored cache
            if (!cacheIsComplete)
            {
                DataAdapterMethodError res = LoadValuesFromConnection(parameter, cancellationToken, out values);
                if (res != null)
                {
                    return res;
                }
                AddToCache(values);
                return null;
            }

            values = new List<Value>();

            return null;
        }

        /// <summary>
        /// Sends both the parameter's caption and its unique name to the server's member
        /// validation. On error the out list is empty and the error is returned as is.
        /// </summary>
        private DataAdapterMethodError LoadValuesFromConnection(ValidationParameter parameter, CancellationToken cancellationToken, out List<Value> loadedValues)
        {
            DataAdapterMethodError res = connection.MemberValidation(
                connection.ConnectionSettings.DatabaseName,
                connection.ConnectionSettings.CubeName,
                variable.HierarchyUniqueIdentifier,
                parameter.MemberCaption,
                parameter.MemberUniqueName,
                cancellationToken,
                out IList<MemberData> members);

            loadedValues = res == null ? CreateValues(members, cancellationToken) : new List<Value>();
            return res;
        }

        /// <summary>
        /// The unique-name entry is overwritten. A caption list gets the value only if it does not
        /// already hold one with the same unique name, since Value equality compares unique names
        /// only.
        /// </summary>
        private void AddToCache(IEnumerable<Value> values)
        {
            foreach (Value val in values)
            {
                uniqueNameCache[val.UniqueName] = val;
                if (captionCache.TryGetValue(val.Caption, out List<Value> valuesWithSameCaption))
                {
                    if (!valuesWithSameCaption.Contains(val))
                    {
                        valuesWithSameCaption.Add(val);
                    }
                }
                else
                {
                    captionCache[val.Caption] = new List<Value> { val };
                }
            }
        }

        /// <summary>
        /// Builds the path root first by inserting each member at the front and recursing to its
        /// parent. Level 0 ends the walk, and level 1 adds its parent name without a lookup.
        /// Example: a level-2 member C under B under A starts as [C]; B is then looked up and
        /// recursed on, giving [B, C]. Since B is level 1, A is added, giving [A, B, C]. A failed
        /// parent lookup clears the path and returns the error.
        /// </summary>
        private DataAdapterMethodError GetPath(Value val, IList<string> path, CancellationToken cancellationToken)
        {
            path.Insert(0, val.UniqueName);

            // root node
            if (val.Level == 0)
            {
                return null;
            }

            // level 1 nodes
            if (val.Level == 1)
            {
                path.Insert(0, val.ParentUniqueName);
                return null;
            }

            // level 2 nodes and lower
            DataAdapterMethodError res = LookupValues(new ValidationParameter(null, val.ParentUniqueName), cancellationToken, out List<Value> values);
            if (res != null)
            {
                path.Clear();
                return res;
            }
            // Single throws unless the lookup for the parent's unique name returns exactly one
            // member.
            Value parent = values.Single();

            return GetPath(parent, path, cancellationToken);
        }

        /// <summary>
        /// Checks the token for each member, so cancellation throws OperationCanceledException
        /// midway. It applies the same filter as VariableMembersContainer: only regular members are
        /// kept, and for mandatory variables a member captioned "#" is dropped.
        /// </summary>
        private List<Value> CreateValues(IEnumerable<MemberData> members, CancellationToken cancellationToken)
        {
            var values = new List<Value>();
            foreach (MemberData member in members)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (member.MemberType == (int)AdomdMemberType.Regular)
                {
                    if (member.Caption == "#" && variable.VariableEntryType == VariableEntryType.Mandatory)
                        continue;

                    values.Add(new Value(member));
                }
            }

            return values;
        }

        /// <summary>
        /// Used both as a cache entry and as a path node. Equality and hash code depend only on
        /// UniqueName, so two values with the same unique name but different captions or levels
        /// count as equal.
        /// </summary>
        private sealed class Value
        {
            public Value(MemberData member)
            {
                UniqueName = member.UniqueName;
                Caption = member.Caption;
                Level = member.LevelNumber;
                ParentUniqueName = member.ParentUniqueName;
            }

            public Value(string uniqueName, string caption, int levelNumber, string parentUniqueName)
            {
                UniqueName = uniqueName;
                Caption = caption;
                Level = levelNumber;
                ParentUniqueName = parentUniqueName;
            }

            public string UniqueName { get; private set; }
            public string Caption { get; private set; }
            public int Level { get; private set; }
            public string ParentUniqueName { get; private set; }

            public override bool Equals(object? obj)
            {
                if (ReferenceEquals(this, obj))
                    return true;
                var valueObj = obj as Value;
                return valueObj != null && UniqueName == valueObj.UniqueName;
            }

            public override int GetHashCode()
            {
                return UniqueName.GetHashCode();
            }
        }
    }
}
