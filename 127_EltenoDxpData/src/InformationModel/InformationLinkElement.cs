/*
 * Holds one information link definition: the columns, filters and procedures it references, plus
 * its joins, SQL overrides, result transformation, static and promptable filters, named parameter
 * definitions and cache settings. An instance is built from a service-side InformationLink through
 * Initialize, from explicit collections, or from a serialization stream, and
 * ToInternalInformationLink turns it back into the service form. The referenced elements
 * themselves are resolved later into a shared cache, either from a manager or from a JobSpec, with
 * one lock guarding it. Result column metadata, prompt-value loading, user-dependence checks and
 * named-parameter discovery all read that cache, so one of the LoadElements overloads should run
 * before them. LoadColumnValues builds a temporary derived link with a distinct transformation and
 * runs it to fetch the values offered for one prompted column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Serialized through the protected SerializationInfo constructor and GetObjectData. Both use
    /// the same string keys, and the resolved element cache is left out of the stream.
    /// </summary>
    [Serializable]
    [PersistenceVersion(12, 0)]
    internal class InformationLinkElement : InformationModelElement
    {
        /// <summary>
        /// Property keys stored on individual element references, not on the link itself.
        /// GetPromptSettingMandatory and GetPromptSettingMaxSelections read them through
        /// GetElementReferenceProperty.
        /// </summary>
        internal static string PropertyKeyPromptSettings_DXP2_0_Mandatory = "Elteno.Internal.PromptSettings_DXP2_0.Mandatory";
        internal static string PropertyKeyPromptSettings_DXP2_0_MaxSelections = "Elteno.Internal.PromptSettings_DXP2_0.MaxSelections";

        /// <summary>
        /// Order matters: it sets the order of result columns in GetStaticResultColumnMetadata and
        /// of the list returned by LoadElements(manager), and GetPromptGroup and
        /// GetElementReferenceProperties use the first reference with a matching id.
        /// </summary>
        private readonly List<ElementReference> elementReferences;
        /// <summary>
        /// Procedure ids that are resolved into the element cache next to the element references,
        /// so both LoadElements overloads must include them.
        /// </summary>
        private readonly List<Guid> preProcedureReferences;
        private readonly List<Guid> postProcedureReferences;
        /// <summary>
        /// Join ids are only reported as dependencies, serialized, converted, and passed on to the
        /// temporary link built by LoadColumnValues; they are never resolved into the cache.
        /// </summary>
        private readonly List<Guid> joinReferences;
        private readonly InformationLinkTransformation transformation;
        private readonly List<InformationLinkSql> sql;
        /// <summary>
        /// Guid.Empty means no join data source; ToInternalInformationLink turns it into a null id
        /// and Initialize turns a null or empty id back into Guid.Empty.
        /// </summary>
        private readonly Guid joinDataSourceId;
        private readonly List<Parameter> staticFilters;
        private readonly List<Parameter> promptableFilters;
        /// <summary>
        /// Keyed by parameter id. Initialize builds it with a current-culture ignore-case comparer,
        /// but the collection constructor copies with the default case-sensitive comparer, and the
        /// deserialization constructor starts it empty.
        /// </summary>
        private readonly Dictionary<string, Parameter> namedParameterDefinitions;
        private readonly InformationLinkCacheSettings cacheSettings;

        /// <summary>
        /// Resolved referenced elements, filled by either LoadElements overload; null until then
        /// and after deserialization.
        /// </summary>
        [NonSerialized]
        private CachedInformationModelElements cachedElements;
        /// <summary>
        /// Guards every read and write of cachedElements, so two threads calling LoadElements
        /// cannot both resolve and replace the cache.
        /// </summary>
        private readonly object cachedElementsLock = new object();

        [DoNotUseOutsideAssembly]
        internal InformationLinkElement(InformationLink infoLink)
            : base(infoLink)
        {
            // Readonly fields can only be set in a constructor, so the static Initialize hands
            // each one back through an out argument instead of assigning it itself.
            Initialize(
                infoLink, 
                out elementReferences, 
                out joinDataSourceId, 
                out joinReferences, 
                out postProcedureReferences, 
                out preProcedureReferences, 
                out sql, 
                out transformation, 
                out staticFilters, 
                out promptableFilters, 
                out namedParameterDefinitions,
                out cacheSettings);
        }

        /// <summary>
        /// Convenience overload that gives an unnamed element with an empty id and parent, empty
        /// description and properties, and no cache settings; LoadColumnValues uses it for its
        /// temporary link.
        /// </summary>
        internal InformationLinkElement(IEnumerable<ElementReference> elementReferences, IEnumerable<Guid> preProcedureReferences, IEnumerable<Guid> postProcedureReferences, IEnumerable<Guid> joinReferences,
                            InformationLinkTransformation transformation, IEnumerable<InformationLinkSql> sql, Guid joinDataSourceId, IEnumerable<Parameter> staticFilters,
                            IEnumerable<Parameter> promptableFilters, IDictionary<string, Parameter> namedParameterDefinitions)
            : this(elementReferences, preProcedureReferences, postProcedureReferences, joinReferences,
                    transformation, sql, joinDataSourceId, staticFilters,
                    promptableFilters, namedParameterDefinitions,
                    Guid.Empty, null, string.Empty, new Dictionary<string, string>(), Guid.Empty, null)
        {
        }

        internal InformationLinkElement(IEnumerable<ElementReference> elementReferences, IEnumerable<Guid> preProcedureReferences, IEnumerable<Guid> postProcedureReferences, IEnumerable<Guid> joinReferences,
            InformationLinkTransformation transformation, IEnumerable<InformationLinkSql> sql, Guid joinDataSourceId, IEnumerable<Parameter> staticFilters,
            IEnumerable<Parameter> promptableFilters, IDictionary<string, Parameter> namedParameterDefinitions,
            Guid id, string name, string description, IDictionary<string, string> properties, Guid parentId, InformationLinkCacheSettings cacheSettings)
            : base(id, name, description, properties, parentId)
        {
            // Each input sequence is copied into a new list, so later changes to the caller's
            // collections do not reach this element, though the contained objects are shared. A
            // null sequence makes the List constructor throw ArgumentNullException.
            this.elementReferences = new List<ElementReference>(elementReferences);
            this.preProcedureReferences = new List<Guid>(preProcedureReferences);
            this.postProcedureReferences = new List<Guid>(postProcedureReferences);
            this.joinReferences = new List<Guid>(joinReferences);

            // Transformation and cache settings are stored as given and may be null.
            this.transformation = transformation;
            this.sql = new List<InformationLinkSql>(sql);
            
            this.joinDataSourceId = joinDataSourceId;

            this.staticFilters = new List<Parameter>(staticFilters);
            this.promptableFilters = new List<Parameter>(promptableFilters);

            // The copy uses the default comparer, so keys here are case-sensitive even if the
            // source dictionary ignored case.
            this.namedParameterDefinitions = new Dictionary<string, Parameter>(namedParameterDefinitions);

            this.cacheSettings = cacheSettings;
        }

        /// <summary>
        /// Builds the definition from jobSpec.informationLink, then fills the cache from the
        /// references the JobSpec already resolved; a null resolved entry throws
        /// InformationModelException.
        /// </summary>
        public InformationLinkElement(JobSpec jobSpec)
            : this(jobSpec.informationLink)
        {
            LoadElements(jobSpec);
        }

        public override ElementType ElementType
        {
            get
            {
                return ElementType.InformationLink;
            }
        }

        /// <summary>
        /// This and the following collection properties return the internal list itself, not a
        /// copy, so edits through them change this element.
        /// </summary>
        public IList<ElementReference> ElementReferences
        {
            get
            {
                return this.elementReferences;
            }
        }

        /// <summary>
        /// Null when the link has no transformation; Initialize only produces PivotTransformation
        /// or DistinctTransformation.
        /// </summary>
        public InformationLinkTransformation Transformation
        {
            get
            {
                return this.transformation;
            }
        }

        public IList<Guid> JoinReferences
        {
            get
            {
                return this.joinReferences;
            }
        }

        public IList<InformationLinkSql> Sql
        {
            get
            {
                return this.sql;
            }
        }

        public IList<Guid> PreProcedureReferences
        {
            get
            {
                return this.preProcedureReferences;
            }
        }

        public IList<Guid> PostProcedureReferences
        {
            get
            {
                return this.postProcedureReferences;
            }
        }

        public Guid JoinDataSourceId
        {
            get
            {
                return this.joinDataSourceId;
            }
        }

        public IList<Parameter> StaticFilters
        {
            get
            {
                return this.staticFilters;
            }
        }

        public IList<Parameter> PromptableFilters
        {
            get
            {
                return this.promptableFilters;
            }
        }

        /// <summary>
        /// Also the live dictionary; UpdateNamedParameterDefinitions adds and removes entries
        /// through it.
        /// </summary>
        public IDictionary<string, Parameter> NamedParameterDefinitions
        {
            get
            {
                return this.namedParameterDefinitions;
            }
        }

        /// <summary>
        /// Null when the service link carried no cache settings.
        /// </summary>
        public InformationLinkCacheSettings CacheSettings
        {
            get
            {
                return this.cacheSettings;
            }
        }

        /// <summary>
        /// Builds column metadata for the link's static result. Each visible column reference gives
        /// one entry, limited to the pivot key references when a pivot transformation is set, and
        /// each referenced procedure adds all its result columns. Name clashes are resolved at the
        /// end. Throws when the cache has not been loaded.
        /// </summary>
        public IList<DataColumnProperties> GetStaticResultColumnMetadata(bool parseKeywordsProperty)
        {
            CachedInformationModelElements elements = this.CachedElements;
            if (elements == null)
            {
                throw new InvalidOperationException("Referenced elements have not been loaded.");
            }
            List<DataColumnProperties> columns = new List<DataColumnProperties>();

            /*
            The pivot transformation takes the static filters as a separate argument making it 
            harder to determine whether or not a reference column will appear in the end result.
            Therefore we special case this scenario where we filter out columns that re not part 
            of the generated result.
            */
            PivotTransformation pivotTransformation = transformation as PivotTransformation;
            Set<string> pivotTransformationResult = null;
            if (pivotTransformation != null)
            {
                pivotTransformationResult = new Set<string>();
                // The Contains check keeps a key listed twice from being added twice.
                foreach (string columnName in pivotTransformation.KeyReferences)
                {
                    if (!pivotTransformationResult.Contains(columnName))
                        pivotTransformationResult.Add(columnName);
                }
            }

            foreach (ElementReference elementRef in this.elementReferences)
            {
                ColumnElement column = elements[elementRef.ElementId] as ColumnElement;
                if (column != null)
                {
                    // Hidden references are always dropped. With a pivot, a column survives only
                    // if its id string is one of the pivot key references.
                    if (!elementRef.IsHidden &&
                        (pivotTransformationResult == null || pivotTransformationResult.Contains(GuidConverter.Convert(elementRef.ElementId))))
                    {
                        DataColumnProperties columnProperties = new DataColumnProperties();
                        columnProperties.Name = column.Name;
                        columnProperties.ExternalName = column.Name;
                        // Only table columns get an ExternalId; procedure result columns below
                        // leave it unset.
                        columnProperties.ExternalId = GuidConverter.Convert(column.Id);
                        columnProperties.DataType = DataTypes.ToDataType(column.DataType);
                        foreach (KeyValuePair<string, string> pair in column.Properties)
                        {
                            // A key that already exists on columnProperties is left as it is, so
                            // the first value seen for a key wins.
                            if (!columnProperties.PropertyExists(pair.Key))
                            {
                                // A property that SetProperty rejects with
                                // InvalidOperationException is skipped silently and the column is
                                // still added.
                                try
                                {
                                    // The key match ignores case, so "keywords" and "KEYWORDS" are
                                    // also turned into a keyword list.
                                    if (parseKeywordsProperty && pair.Key.Equals("Keywords", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Create ORed list to support free form text search
                                        columnProperties.SetProperty(pair.Key, LibraryPropertyCollection.MakeKeywordList(pair.Value));
                                    }
                                    else
                                    {
                                        columnProperties.SetProperty(pair.Key, pair.Value);
                                    }
                                }
                                catch (InvalidOperationException)
                                {
                                }
                            }
                        }
                        columns.Add(columnProperties);
                    }
                }
                else
                {
                    ProcedureElement procedure = elements[elementRef.ElementId] as ProcedureElement;
                    if (procedure != null)
                    {
                        // Procedure result columns ignore IsHidden and the pivot key filter; every
                        // result column of the procedure is added.
                        foreach (ProcedureResultColumn resultColumn in procedure.ResultColumns)
                        {
                            DataColumnProperties columnProperties = new DataColumnProperties();
                            columnProperties.Name = resultColumn.Name;
                            columnProperties.ExternalName = resultColumn.SourceName;
                            columnProperties.DataType = DataTypes.ToDataType(resultColumn.DataType);
                            columns.Add(columnProperties);
                        }
                    }
                }
            }
            // Renames the columns in place, so the returned list already has the final names.
            ResolveColumnNameConflicts(columns);
            return columns;
        }

        /// <summary>
        /// Gives duplicate names numbered suffixes without hitting names already present. For A, A,
        /// A(1), B: A(1) is taken, so the first A becomes A(2), and since A(2) is now registered
        /// the second A becomes A(3). The map uses the default comparer, so names that differ only
        /// in case are not treated as duplicates here.
        /// </summary>
        private static void ResolveColumnNameConflicts(List<DataColumnProperties> columns)
        {
            Dictionary<string, List<int>> conflicts = new Dictionary<string, List<int>>();
            for (int i = 0; i < columns.Count; i++)
            {
                List<int> columnDefs;
                string columnName = columns[i].Name;
                if (!conflicts.TryGetValue(columnName, out columnDefs))
                {
                    columnDefs = new List<int>();
                    conflicts.Add(columnName, columnDefs);
                }
                columnDefs.Add(i);
            }

            // The loop below registers each new name in this copy, not in conflicts, because
            // adding to the dictionary being enumerated would throw.
            Dictionary<string, List<int>> oldConflicts = new Dictionary<string, List<int>>(conflicts);
            foreach (KeyValuePair<string, List<int>> item in conflicts)
            {
                if (item.Value.Count > 1)
                {
                    // The index is not reset per column, and each chosen name is registered, so
                    // the while loop moves the next duplicate past it. For A, A the result is
                    // A(1), A(2).
                    int index = 1;
                    foreach (int columnDef in item.Value)
                    {
                        string columnName = columns[columnDef].Name + "(" + index.ToString() + ")";
                        while (oldConflicts.ContainsKey(columnName))
                        {
                            index++;
                            columnName = columns[columnDef].Name + "(" + index.ToString() + ")";
                        }
                        
                        List<int> newColumnDef = new List<int>();
                        newColumnDef.Add(columnDef);
                        oldConflicts.Add(columnName, newColumnDef);
                        columns[columnDef].Name = columnName;
                    }
                }
            }
            List<string> names = new List<string>(columns.Count);
            for (int i = 0; i < columns.Count; i++)
            {
                names.Add(columns[i].Name);
            }
            // Final pass: all names, in column order, are handed to
            // NameString.CreateUniqueNameCollection with "Column", and its results are written
            // back by position.
            IList<string> uniqueNames = NameString.CreateUniqueNameCollection("Column", names);
            for (int i = 0; i < columns.Count; i++)
            {
                columns[i].Name = uniqueNames[i];
            }
        }

        /// <summary>
        /// Resolves element references, pre-procedures and post-procedures through the manager
        /// once, then returns only the elements for the element references, in reference order.
        /// Later calls reuse the cache and skip the manager.
        /// </summary>
        internal IList<InformationModelElement> LoadElements(InternalInformationModelManager manager)
        {
            lock (this.cachedElementsLock)
            {
                if (this.cachedElements == null)
                {
                    List<Guid> elementIds = new List<Guid>();
                    foreach (ElementReference reference in elementReferences)
                    {
                        elementIds.Add(reference.ElementId);
                    }
                    elementIds.AddRange(this.preProcedureReferences);
                    elementIds.AddRange(this.postProcedureReferences);

                    IList<InformationModelElement> elements = manager.LoadElements(elementIds);
                    // A count mismatch only says that some id did not resolve, not which one; the
                    // cache stays null, so a later call tries again.
                    if (elements.Count != elementIds.Count)
                    {
                        throw new InformationModelException(InformationModelExceptionFaultCode.ValidationError, "Unresolved element reference.");
                    }

                    this.cachedElements = new CachedInformationModelElements(elements);
                }
                List<InformationModelElement> res = new List<InformationModelElement>();
                foreach (ElementReference reference in this.elementReferences)
                {
                    res.Add(this.cachedElements[reference.ElementId]);
                }
                return res;
            }
        }

        /// <summary>
        /// JobSpec variant that builds the cache from references the server already resolved,
        /// appending element references, then pre-procedures, then post-procedures. It does nothing
        /// if a cache exists, even one built by the other overload.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void LoadElements(JobSpec jobSpec)
        {
            lock (this.cachedElementsLock)
            {
                if (this.cachedElements != null)
                {
                    return;
                }

                try
                {
                    List<InformationModelElement> elements = new List<InformationModelElement>();

                    // A null reference array counts as empty, but a null entry inside an array
                    // stops the whole load.
                    if (jobSpec.referencedElementsRefs != null)
                    {
                        foreach (IMElement element in jobSpec.referencedElementsRefs)
                        {
                            if (element == null)
                            {
                                throw new InformationModelException(InformationModelExceptionFaultCode.ValidationError, "Unresolved element reference.");
                            }
                            elements.Add(Elteno.Dxp.Data.InformationModel.InformationModelElement.ToInformationModelElement(element));
                        }
                    }

                    if (jobSpec.preProceduresRefs != null)
                    {
                        foreach (Procedure procedure in jobSpec.preProceduresRefs)
                        {
                            if (procedure == null)
                            {
                                throw new InformationModelException(InformationModelExceptionFaultCode.ValidationError, "Unresolved procedure reference.");
                            }
                            elements.Add(Elteno.Dxp.Data.InformationModel.InformationModelElement.ToInformationModelElement(procedure));
                        }
                    }

                    if (jobSpec.postProceduresRefs != null)
                    {
                        foreach (Procedure procedure in jobSpec.postProceduresRefs)
                        {
                            if (procedure == null)
                            {
                                throw new InformationModelException(InformationModelExceptionFaultCode.ValidationError, "Unresolved procedure reference.");
                            }
                            elements.Add(Elteno.Dxp.Data.InformationModel.InformationModelElement.ToInformationModelElement(procedure));
                        }
                    }

                    this.cachedElements = new CachedInformationModelElements(elements);
                }
                catch
                {
                    // Any failure leaves the cache null, so no partly built cache is kept and the
                    // next call starts over.
                    this.cachedElements = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Makes the named parameter definitions match the ids in jobSpec and reports whether
        /// anything changed. With defs {p1, p2} and server ids [p2, p3], p3 gets a default
        /// definition, p1 is removed, and the result is true.
        /// </summary>
        internal bool UpdateNamedParameterDefinitions(JobSpec jobSpec)
        {
            IDictionary<string, Parameter> parameterDefinitions = this.NamedParameterDefinitions;

            // A saved link (non-empty Id) with no element references drops all its definitions; an
            // unsaved one with none still goes through the normal sync below.
            if (this.ElementReferences.Count == 0 && this.Id != Guid.Empty)
            {
                if (parameterDefinitions.Count > 0)
                {
                    parameterDefinitions.Clear();
                    return true;
                }
                return false;
            }

            bool changed = false;

            // Add named parameters
            Set<string> serverNamedParameters = new Set<string>();
            if (jobSpec.namedParameterReferencesRefs != null)
            {
                // A null id array counts as an empty set, so every existing definition is then
                // removed.
                serverNamedParameters.AddRange(jobSpec.namedParameterReferencesRefs);
            }
            foreach (string parameterId in serverNamedParameters)
            {
                if (!parameterDefinitions.ContainsKey(parameterId))
                {
                    Parameter parameter = Parameter.CreateDefaultNamedParameterDefinition(parameterId);
                    parameterDefinitions.Add(parameterId, parameter);
                    changed = true;
                }
            }

            // Remove unreferenced parameters
            List<string> currentParameterIds = new List<string>(parameterDefinitions.Keys);
            // Keys were copied into a list on the line above, because removing from the dictionary
            // while enumerating its Keys would throw.
            foreach (string parameterId in currentParameterIds)
            {
                if (!serverNamedParameters.Contains(parameterId))
                {
                    parameterDefinitions.Remove(parameterId);
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Adds named parameter ids found in the base element, the static filters and the cached
        /// elements of the element references. If the cache is not loaded, referenced elements add
        /// nothing and no error is raised.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override void FindNamedParameters(HashSet<string> parameters)
        {
            base.FindNamedParameters(parameters);
            if (this.staticFilters != null)
            {
                foreach (Parameter parameter in staticFilters)
                    parameter.FindNamedParameters(parameters);
            }
            CachedInformationModelElements elements = this.CachedElements;
            if (elements != null)
            {
                foreach (ElementReference elementReference in this.elementReferences)
                {
                    elements[elementReference.ElementId].FindNamedParameters(parameters);
                }
            }
        }

        /// <summary>
        /// Adds the id of every library item this link uses to the set: referenced elements,
        /// procedures, joins, SQL overrides, the join data source, all filters and parameter
        /// definitions, and the cache settings.
        /// </summary>
        internal override void AddLibraryDependencies(HashSet<Guid> dependencies)
        {
            base.AddLibraryDependencies(dependencies);

            foreach (ElementReference reference in this.elementReferences)
            {
                reference.AddLibraryDependencies(dependencies);
            }

            dependencies.AddRange(preProcedureReferences);
            dependencies.AddRange(postProcedureReferences);
            dependencies.AddRange(joinReferences);

            foreach (InformationLinkSql sql in this.sql)
            {
                sql.AddLibraryDependencies(dependencies);
            }

            // Added unconditionally, so Guid.Empty goes into the set when there is no join data
            // source.
            dependencies.Add(joinDataSourceId);

            foreach (Parameter parameter in this.staticFilters)
            {
                parameter.AddLibraryDependencies(dependencies);
            }

            foreach (Parameter parameter in this.promptableFilters)
            {
                parameter.AddLibraryDependencies(dependencies);
            }

            foreach (Parameter parameter in this.namedParameterDefinitions.Values)
            {
                parameter.AddLibraryDependencies(dependencies);
            }

            if (cacheSettings != null)
            {
                cacheSettings.AddLibraryDependencies(dependencies);
            }
        }

        /// <summary>
        /// Returns true as soon as an SQL override, a static filter or a referenced element is user
        /// dependent. SQL and filters are checked first, so a definite true needs no loaded cache;
        /// with no cache and nothing found so far, the answer is true.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override bool IsUserDependent()
        {
            if (this.sql != null)
            {
                foreach (InformationLinkSql sql in this.sql)
                {
                    if (sql != null)
                    {
                        if (IsUserDependent(sql.ModifiedPostCommands) || IsUserDependent(sql.ModifiedPreCommands) || IsUserDependent(sql.ModifiedQuery))
                            return true;
                    }
                }
            }

            if (this.staticFilters != null)
            {
                foreach (Parameter filter in this.staticFilters)
                {
                    if (filter.IsUserDependent())
                        return true;
                }
            }

            CachedInformationModelElements elements = this.CachedElements;
            if (elements == null)
                return true;
            foreach (ElementReference elementReference in this.elementReferences)
            {
                if (elements[elementReference.ElementId].IsUserDependent())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A null command list counts as not user dependent; the first user-dependent entry stops
        /// the scan.
        /// </summary>
        private static bool IsUserDependent(IEnumerable<string> modifiedSql)
        {
            if (modifiedSql == null)
                return false;
            foreach(string part in modifiedSql)
            {
                if (IsUserDependent(part))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Null text counts as not user dependent; anything else is passed to
        /// Parameter.IsUserDependent.
        /// </summary>
        private static bool IsUserDependent(string modifiedSql)
        {
            if (modifiedSql == null)
                return false;
            return Parameter.IsUserDependent(modifiedSql);
        }

        /// <summary>
        /// Reads under the same lock as the loaders, so a caller sees either null or a fully built
        /// cache; null means nothing is loaded yet.
        /// </summary>
        public CachedInformationModelElements CachedElements
        {
            get
            {
                lock (this.cachedElementsLock)
                {
                    return this.cachedElements;
                }
            }
        }

        /// <summary>
        /// Guid.Empty always gives false. Element references, pre-procedures and post-procedures
        /// are checked, but join references are not.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal bool ContainsElementOrProcedure(Guid elementId)
        {
            if (elementId == Guid.Empty)
            {
                return false;
            }

            if (this.elementReferences != null)
            {
                foreach (ElementReference elementReference in this.elementReferences)
                {
                    if (elementReference.ElementId == elementId)
                    {
                        return true;
                    }
                }
            }

            if (this.preProcedureReferences != null && this.preProcedureReferences.Contains(elementId))
            {
                return true;
            }

            if (this.postProcedureReferences != null && this.postProcedureReferences.Contains(elementId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// False when a cached filter element, or a static filter, in the column's prompt group
        /// uses named parameters, since LoadColumnValues would have no values for them. Requires
        /// the cache to be loaded. An unreferenced column gets group -1 and so matches other
        /// unreferenced ids.
        /// </summary>
        internal bool CanLoadColumnValues(Guid columnId)
        {
            int promptGroup = this.GetPromptGroup(columnId);
            foreach (InformationModelElement element in this.CachedElements.Values)
            {
                if (element is FilterElement && this.GetPromptGroup(element.Id) == promptGroup && element.FindNamedParameters().Count > 0)
                    return false;
            }
            foreach (Parameter parameter in this.StaticFilters)
            {
                if (this.GetPromptGroup(parameter.ElementId) == promptGroup)
                {
                    HashSet<string> namedParameters = new HashSet<string>();
                    parameter.FindNamedParameters(namedParameters);
                    if (namedParameters.Count > 0)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the values with no dependency or additional parameters.
        /// </summary>
        public IList LoadColumnValues(IServiceProvider serviceProvider, Guid columnId)
        {
            return this.LoadColumnValues(serviceProvider, columnId, new Parameter[0], new Parameter[0]);
        }

        /// <summary>
        /// Builds a temporary link holding the column, the filter elements and static filters of
        /// its prompt group, and the elements the parameters point to, with a distinct
        /// transformation. It runs that link and returns the valid values of the first result
        /// column. Requires a loaded cache.
        /// </summary>
        internal IList LoadColumnValues(IServiceProvider serviceProvider, Guid columnId, IList<Parameter> dependencyParameters, IList<Parameter> additionalParameters)
        {
            List<Parameter> parameters = new List<Parameter>();
            HashSet<Guid> references = new HashSet<Guid>();
            List<ElementReference> elementReferences = new List<ElementReference>();
            int promptGroup = this.GetPromptGroup(columnId);
            // The column goes in first, and the reader later reads only Columns[0]; the references
            // set keeps any id from being added twice.
            elementReferences.Add(new ElementReference(columnId));
            references.Add(columnId);
            // Parameter on the column itself with the expression "%Column% is not null"; it is
            // always the first entry in the parameter list.
            Parameter isNotNullParameter = new Parameter();
            isNotNullParameter.ElementId = columnId;
            isNotNullParameter.Expression = "%Column% is not null";
            parameters.Add(isNotNullParameter);

            foreach (InformationModelElement element in this.CachedElements.Values)
            {
                // The cache also holds procedures, but only FilterElement entries in the same
                // prompt group are added.
                if (element is FilterElement && this.GetPromptGroup(element.Id) == promptGroup && !references.Contains(element.Id))
                {
                    elementReferences.Add(new ElementReference(element.Id));
                    references.Add(element.Id);
                }
            }

            List<Parameter> filters = new List<Parameter>();
            foreach (Parameter parameter in this.StaticFilters)
            {
                if (this.GetPromptGroup(parameter.ElementId) == promptGroup)
                {
                    filters.Add(parameter);
                    if (!references.Contains(parameter.ElementId))
                    {
                        // Static filter targets are added with the two-argument ElementReference
                        // constructor, unlike the filter elements above.
                        elementReferences.Add(new ElementReference(parameter.ElementId, true));
                        references.Add(parameter.ElementId);
                    }
                }
            }

            foreach (Parameter parameter in additionalParameters)
            {
                // Named additional parameters are always kept; unnamed ones only when their
                // element is in the column's prompt group. Dependency parameters on the next line
                // are added without that check.
                if (parameter.IsNamed || this.GetPromptGroup(parameter.ElementId) == promptGroup)
                {
                    parameters.Add(parameter);
                }
            }
            parameters.AddRange(dependencyParameters);
            foreach (Parameter parameter in parameters)
            {
                // Makes sure every parameter's element is part of the temporary link; parameters
                // with an empty ElementId are skipped.
                if (parameter.ElementId != Guid.Empty && !references.Contains(parameter.ElementId))
                {
                    elementReferences.Add(new ElementReference(parameter.ElementId, true));
                    references.Add(parameter.ElementId);
                }
            }

            // The temporary link has no pre- or post-procedures, no SQL overrides and no join data
            // source. It keeps this link's joins and gets a copy of its named parameter
            // definitions.
            InformationLinkDataSource source = new InformationLinkDataSource(
                new InformationLinkElement(
                    elementReferences,
                    new List<Guid>(),
                    new List<Guid>(),
                    this.JoinReferences != null ? this.JoinReferences : new List<Guid>(),
                    new DistinctTransformation(),
                    new List<InformationLinkSql>(),
                    Guid.Empty,
                    filters,
                    new List<Parameter>(),
                    this.NamedParameterDefinitions),
                InformationLinkParameter.ToInformationLinkParameters(parameters));

            DataLoadSettings settings = new DataLoadSettings(false, false, serviceProvider, true, new HashSet<Guid>());
            // The connection is disposed by the using block even when the query fails; exceptions
            // from Connect are thrown before the try and are not wrapped.
            using (DataSourceConnection conn = source.Connect(serviceProvider, DataSourcePromptMode.RequiredOnly, true, settings))
            {
                try
                {
                    using (DataRowReader reader = conn.ExecuteQuery2())
                    {
                        DataValueCursor cursor = reader.Columns[0].Cursor;
                        List<object> result = new List<object>();
                        while (reader.MoveNext())
                        {
                            // Rows whose value is not valid are skipped, so the list can be
                            // shorter than the row count.
                            if (cursor.IsCurrentValueValid)
                                result.Add(cursor.CurrentDataValue.ValidValue);
                        }
                        return result;
                    }
                }
                catch (CanceledException)
                {
                    // Cancellation and DataException pass through unchanged; they must come before
                    // the general catch, which wraps every other error in ImportException.
                    throw;
                }
                catch (DataException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new ImportException("Failed to load prompt column values.", ex);
                }
            }
        }

        /// <summary>
        /// Returns the prompt group of the first reference with this id, or -1 when the id is not
        /// among the element references.
        /// </summary>
        private int GetPromptGroup(Guid elementId)
        {
            foreach (ElementReference reference in this.ElementReferences)
            {
                if (reference.ElementId == elementId)
                    return reference.PromptGroup;
            }
            return -1;
        }

        /// <summary>
        /// Converts the service-side link into client collections. Null arrays become empty lists,
        /// and a null or empty join data source id becomes Guid.Empty. An unknown transformation
        /// type throws NotSupported, and missing cache settings stay null.
        /// </summary>
        private static void Initialize(InformationLink infoLink, out List<ElementReference> elementReferences, out Guid joinDataSourceId, out List<Guid> joinReferences, out List<Guid> postProcedureReferences, out List<Guid> preProcedureReferences, out List<InformationLinkSql> sql, out InformationLinkTransformation transformation, out List<Parameter> staticFilters, out List<Parameter> promptableFilters, out Dictionary<string, Parameter> namedParameterDefinitions, out InformationLinkCacheSettings cacheSettings)
        {
            elementReferences = new List<ElementReference>();
            if (infoLink.elementRefs != null)
            {
                foreach (Elteno.Dxp.Services.ZalviniaSoapServices.ElementReference elementRef in infoLink.elementRefs)
                {
                    elementReferences.Add(new ElementReference(elementRef));
                }
            }

            if (infoLink.joinDataSourceId == null || string.IsNullOrEmpty(infoLink.joinDataSourceId))
            {
                joinDataSourceId = Guid.Empty;
            }
            else
            {
                joinDataSourceId = GuidConverter.Convert(infoLink.joinDataSourceId);
            }

            joinReferences = new List<Guid>();
            if (infoLink.joins != null)
            {
                joinReferences.AddRange(Elteno.Dxp.Services.GuidConverter.Convert(infoLink.joins));
            }

            postProcedureReferences = new List<Guid>();
            if (infoLink.postProcedureRefs != null)
            {
                postProcedureReferences.AddRange(Elteno.Dxp.Services.GuidConverter.Convert(infoLink.postProcedureRefs));
            }

            preProcedureReferences = new List<Guid>();
            if (infoLink.preProcedureRefs != null)
            {
                preProcedureReferences.AddRange(Elteno.Dxp.Services.GuidConverter.Convert(infoLink.preProcedureRefs));
            }

            sql = new List<InformationLinkSql>();
            if (infoLink.SQL != null)
            {
                foreach (EditableSql s in infoLink.SQL)
                {
                    sql.Add(new InformationLinkSql(s));
                }
            }

            if (infoLink.transformation != null)
            {
                Elteno.Dxp.Services.ZalviniaSoapServices.PivotTransformation pivotTransformation = infoLink.transformation as Elteno.Dxp.Services.ZalviniaSoapServices.PivotTransformation;
                if (pivotTransformation != null)
                {
                    transformation = new PivotTransformation(pivotTransformation);
                }
                else if (infoLink.transformation is Elteno.Dxp.Services.ZalviniaSoapServices.DistinctTransformation)
                {
                    transformation = new DistinctTransformation();
                }
                else 
                {
                    throw ExceptionHelper.NotSupported("{0} is an unknown serverside transformation", infoLink.transformation);
                }
            }
            else
            {
                transformation = null;
            }

            staticFilters = new List<Parameter>();
            if (infoLink.staticFilters != null)
            {
                foreach (Elteno.Dxp.Services.ZalviniaSoapServices.Parameter filter in infoLink.staticFilters)
                {
                    staticFilters.Add(new Parameter(filter));
                }
            }

            promptableFilters = new List<Parameter>();
            if (infoLink.promptableFilters != null)
            {
                foreach (Elteno.Dxp.Services.ZalviniaSoapServices.Parameter filter in infoLink.promptableFilters)
                {
                    promptableFilters.Add(new Parameter(filter));
                }
            }

            namedParameterDefinitions = new Dictionary<string,Parameter>(StringComparer.CurrentCultureIgnoreCase);
            if (infoLink.namedParameterDefinitions != null)
            {
                foreach (Elteno.Dxp.Services.ZalviniaSoapServices.Parameter paramDef in infoLink.namedParameterDefinitions)
                {
                    // Assigning through the indexer lets a later definition with the same id,
                    // compared ignoring case, replace an earlier one instead of throwing.
                    namedParameterDefinitions[paramDef.parameterId] = new Parameter(paramDef);
                }
            }

            cacheSettings = null;
            if (infoLink.cacheSettings != null)
            {
                bool cacheable = infoLink.cacheSettings.cacheable;
                int cacheTimeout = infoLink.cacheSettings.cacheTimeout;

                List<InformationLinkCacheSettings.ValidationQuery> cacheValidationQueries = new List<InformationLinkCacheSettings.ValidationQuery>();
                if (infoLink.cacheSettings.cacheValidationQueries != null)
                {
                    foreach (Elteno.Dxp.Services.ZalviniaSoapServices.ValidationQuery validationQuery in infoLink.cacheSettings.cacheValidationQueries)
                    {
                        // new Guid(string) throws on a null or badly formatted data source id,
                        // which aborts the whole conversion.
                        cacheValidationQueries.Add(new InformationLinkCacheSettings.ValidationQuery(new Guid(validationQuery.dataSourceId), validationQuery.sqlQuery));
                    }
                }

                cacheSettings = new InformationLinkCacheSettings(
                    cacheable,
                    cacheTimeout,
                    cacheValidationQueries);
            }
        }

        /// <summary>
        /// Reverse of Initialize. Element references and SQL always get arrays, even empty ones,
        /// while empty filter lists, no named definitions, no transformation or no cache settings
        /// leave those fields unset, which Initialize reads back as empty or null.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal InformationLink ToInternalInformationLink()
        {
            InformationLink infoLink = new InformationLink();
            base.ToInternalElement(infoLink);

            infoLink.elementRefs = new Elteno.Dxp.Services.ZalviniaSoapServices.ElementReference[elementReferences.Count];
            for (int i = 0; i < elementReferences.Count; i++)
            {
                infoLink.elementRefs[i] = elementReferences[i].ToInternalElementReference();
            }

            // Guid.Empty goes out as a null id, which Initialize maps back to Guid.Empty.
            if (joinDataSourceId == Guid.Empty)
            {
                infoLink.joinDataSourceId = null;
            }
            else
            {
                infoLink.joinDataSourceId = GuidConverter.Convert(joinDataSourceId);
            }

            infoLink.joins = Elteno.Dxp.Services.GuidConverter.Convert(joinReferences);
            infoLink.postProcedureRefs = Elteno.Dxp.Services.GuidConverter.Convert(postProcedureReferences);
            infoLink.preProcedureRefs = Elteno.Dxp.Services.GuidConverter.Convert(preProcedureReferences);

            infoLink.SQL = new EditableSql[sql.Count];
            for (int i = 0; i < sql.Count; i++)
            {
                infoLink.SQL[i] = sql[i].ToInternalEditableSql();
            }

            if (transformation != null)
            {
                infoLink.transformation = transformation.Convert();
            }

            if (this.StaticFilters.Count > 0)
            {
                infoLink.staticFilters = new Elteno.Dxp.Services.ZalviniaSoapServices.Parameter[this.StaticFilters.Count];
                for (int i = 0; i < infoLink.staticFilters.Length; i++)
                    infoLink.staticFilters[i] = this.StaticFilters[i].ToInternalParameterDefinition();
            }
            if (this.PromptableFilters.Count > 0)
            {
                infoLink.promptableFilters = new Elteno.Dxp.Services.ZalviniaSoapServices.Parameter[this.PromptableFilters.Count];
                for (int i = 0; i < infoLink.promptableFilters.Length; i++)
                    infoLink.promptableFilters[i] = this.PromptableFilters[i].ToInternalParameterDefinition();
            }
            if (this.namedParameterDefinitions != null && this.namedParameterDefinitions.Count > 0)
            {
                List<Elteno.Dxp.Services.ZalviniaSoapServices.Parameter> parameters = new List<Elteno.Dxp.Services.ZalviniaSoapServices.Parameter>();
                // Definitions go out in the dictionary's enumeration order; their keys are not
                // written separately.
                foreach (Parameter paramDef in this.namedParameterDefinitions.Values)
                {
                    parameters.Add(paramDef.ToInternalParameterDefinition());
                }
                infoLink.namedParameterDefinitions = parameters.ToArray();
            }

            if (cacheSettings != null)
            {
                CacheSettings serverCacheSettings = new CacheSettings();
                serverCacheSettings.cacheable = cacheSettings.Cacheable;
                serverCacheSettings.cacheTimeout = cacheSettings.CacheTimeout;

                if (cacheSettings.CacheValidationQueries.Count > 0)
                {
                    Elteno.Dxp.Services.ZalviniaSoapServices.ValidationQuery[] serverValidationQueries = new Elteno.Dxp.Services.ZalviniaSoapServices.ValidationQuery[cacheSettings.CacheValidationQueries.Count];
                    for (int i = 0; i < serverValidationQueries.Length; i++)
                    {
                        InformationLinkCacheSettings.ValidationQuery clientValidationQuery = cacheSettings.CacheValidationQueries[i];
                        Elteno.Dxp.Services.ZalviniaSoapServices.ValidationQuery serverValidationQuery = new Elteno.Dxp.Services.ZalviniaSoapServices.ValidationQuery();
                        // Guid.ToString gives the standard hyphenated form, which new Guid(string)
                        // in Initialize parses back.
                        serverValidationQuery.dataSourceId = clientValidationQuery.DataSourceId.ToString();
                        serverValidationQuery.sqlQuery = clientValidationQuery.SqlQuery;
                        serverValidationQueries[i] = serverValidationQuery;
                    }
                    serverCacheSettings.cacheValidationQueries = serverValidationQueries;
                }

                infoLink.cacheSettings = serverCacheSettings;
            }

            return infoLink;
        }

        [DoNotUseOutsideAssembly]
        internal override IMElement ToInternalElement()
        {
            return ToInternalInformationLink();
        }

        /// <summary>
        /// Null when the element is not referenced, the property is absent, or the value is not a
        /// boolean; bool.TryParse ignores case and surrounding white space, so " TRUE " reads as
        /// true.
        /// </summary>
        public bool? GetPromptSettingMandatory(Guid elementId)
        {
            string value = GetElementReferenceProperty(elementId, PropertyKeyPromptSettings_DXP2_0_Mandatory);
            if (value == null)
                return null;
            bool result = false;
            return bool.TryParse(value, out result) ? (bool?)result : null;
        }

        /// <summary>
        /// Zero means no limit was read: a missing, unparseable, zero or negative value all give 0.
        /// For example "5" gives 5 and "-2" gives 0.
        /// </summary>
        public int GetPromptSettingMaxSelections(Guid elementId)
        {
            string value = GetElementReferenceProperty(elementId, PropertyKeyPromptSettings_DXP2_0_MaxSelections);
            if (value == null)
                return 0;
            int result = 0;
            return (int.TryParse(value, out result) && result > 0) ? result : 0;
        }

        /// <summary>
        /// Does nothing when the element is not referenced or the value is null, so a property
        /// cannot be removed this way; an existing value is overwritten.
        /// </summary>
        public void SetElementReferenceProperty(Guid elementId, string propertyName, string propertyValue)
        {
            IDictionary<string, string> properties = GetElementReferenceProperties(elementId);
            if (properties != null && propertyValue != null)
            {
                properties[propertyName] = propertyValue;
            }
        }

        /// <summary>
        /// Null when the element is not referenced or has no such property.
        /// </summary>
        public string GetElementReferenceProperty(Guid elementId, string propertyName)
        {
            IDictionary<string, string> properties = GetElementReferenceProperties(elementId);
            if (properties != null)
            {
                string propertyValue = null;
                if (properties.TryGetValue(propertyName, out propertyValue))
                    return propertyValue;
            }
            return null;
        }

        /// <summary>
        /// Returns the properties of the first reference with this id, as used by the setter above,
        /// or null when none matches.
        /// </summary>
        internal IDictionary<string, string> GetElementReferenceProperties(Guid elementId)
        {
            foreach (ElementReference reference in this.ElementReferences)
            {
                if (reference.ElementId == elementId)
                    return reference.Properties;
            }
            return null;
        }

        /// <summary>
        /// Reads by key, so the order of reads does not matter. Procedure and join id lists go
        /// through the library redirector taken from the streaming context, while element
        /// references are read as stored. Named parameter definitions are not in the stream and
        /// start empty with a case-sensitive comparer; the cache starts null.
        /// </summary>
        protected InformationLinkElement(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            LibraryEntryRedirector redirector = LibraryEntryRedirector.GetRedirector(context);

            this.joinDataSourceId = (Guid)info.GetValue("joinDataSourceId", typeof(Guid));
            this.preProcedureReferences = redirector.Redirect((List<Guid>)info.GetValue("preProcedureReferences", typeof(List<Guid>)));
            this.postProcedureReferences = redirector.Redirect((List<Guid>)info.GetValue("postProcedureReferences", typeof(List<Guid>)));
            this.joinReferences = redirector.Redirect((List<Guid>)info.GetValue("joinReferences", typeof(List<Guid>)));

            this.cacheSettings = (InformationLinkCacheSettings)info.GetValue("cacheSettings", typeof(InformationLinkCacheSettings));

            this.elementReferences = (List<ElementReference>)info.GetValue("elementReferences", typeof(List<ElementReference>));
            this.transformation = (InformationLinkTransformation)info.GetValue("transformation", typeof(InformationLinkTransformation));
            this.sql = (List<InformationLinkSql>)info.GetValue("sql", typeof(List<InformationLinkSql>));

            this.staticFilters = (List<Parameter>)info.GetValue("staticFilters", typeof(List<Parameter>));
            this.promptableFilters = (List<Parameter>)info.GetValue("promptableFilters", typeof(List<Parameter>));
            this.namedParameterDefinitions = new Dictionary<string, Parameter>();
        }

        /// <summary>
        /// Keys here must match the ones read in the serialization constructor. Named parameter
        /// definitions and the cache are not written.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("elementReferences", this.elementReferences);
            info.AddValue("preProcedureReferences", this.preProcedureReferences);
            info.AddValue("postProcedureReferences", this.postProcedureReferences);
            info.AddValue("joinReferences", this.JoinReferences);
            info.AddValue("transformation", this.transformation);
            info.AddValue("sql", this.sql);
            info.AddValue("joinDataSourceId", this.joinDataSourceId);
            info.AddValue("staticFilters", this.staticFilters);
            info.AddValue("promptableFilters", this.promptableFilters);
            info.AddValue("cacheSettings", this.cacheSettings);
        }
    }
}
