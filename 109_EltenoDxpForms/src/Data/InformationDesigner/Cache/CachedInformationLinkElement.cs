/*
 * Keeps an editable, cached copy of an information link: the model elements it uses, its joins,
 * its static and prompted filters, its named parameters, its join data source, its SQL, its pivot
 * transformation and its cache settings. InitiateCore fills these collections from a stored
 * InformationLinkElement. It drops any reference or filter it cannot resolve and records each loss
 * in the shared issues object. BuildCore turns the current state back into an
 * InformationLinkElement. Public properties call LoadIfNecessary before handing out a collection.
 * Collection change events feed SetDirty, filter pruning and pivot validation, so bulk loads run
 * with events suppressed and DisposeCore unhooks those handlers before clearing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Nearly every public property calls LoadIfNecessary and then returns the backing field.
    /// Private code that runs during loading, such as ValidateTransformation, reads the fields
    /// directly, so it never re-enters the load.
    /// </summary>
    [Internal.DoNotUseOutsideAssembly]
    internal class CachedInformationLinkElement : CachedModelElement
    {
        #region Properties that need to be loaded from the library

        // Information Link properties

        private Sql sql;
        /// <summary>
        /// Static filters kept here have passed the checks in InitiateCore or were made by
        /// CreateStaticFilter. Edits to a filter's column, type, bounds or values mark the link
        /// dirty through FiltersRegister.
        /// </summary>
        private readonly ReplaceableList<StaticFilter> staticFilters;
        /// <summary>
        /// Prompted filters. Any change to this list reruns PromptableFilters_ItemsChanged, which
        /// clears prompt settings from elements that no longer have a prompt.
        /// </summary>
        private readonly ReplaceableList<PromptableFilter> promptableFilters;
        /// <summary>
        /// Joins resolved from the cache. Only additions and removals mark the link dirty. Join
        /// renames and refreshes reach the collection through JoinsRegister.
        /// </summary>
        private readonly CachedItemCollection<CachedJoinElement> joins;
        /// <summary>
        /// Element references keyed by the referenced element's Id, via ElementsKeyGetter. List
        /// order is pre-procedures, then ordinary references, then post-procedures, as InitiateCore
        /// builds it.
        /// </summary>
        private readonly ReplaceableKeyedCollection<Guid, MutableElementReference> elements;
        /// <summary>
        /// Named parameter definitions, keyed case-insensitively, so "Region" and "REGION" are one
        /// entry.
        /// </summary>
        private readonly ReplaceableDictionary<string, Parameter> namedParameterDefinitions;
        /// <summary>
        /// Holds null when the link has no join data source. BuildCore writes Guid.Empty in that
        /// case, and InitiateCore reads Guid.Empty back as null.
        /// </summary>
        private readonly CachedItemReference<CachedDataSource> joinDataSource;
        /// <summary>
        /// A null transformation means no pivot. ValidateTransformation then always reports the
        /// pivot as valid.
        /// </summary>
        private InformationLinkTransformation transformation;
        /// <summary>
        /// Shared record of problems found while loading. Its PropertyChanged is forwarded as
        /// IssuesChanged.
        /// </summary>
        private readonly InformationLinkIssues issues;
        /// <summary>
        /// Read and written without LoadIfNecessary. It is only filled when InitiateCore runs.
        /// </summary>
        private InformationLinkCacheSettings cacheSettings;

        #endregion

        #region constructors

        /// <summary>
        /// Creates the object around a library entry with every collection empty. Its content can
        /// only come from a later Initiate call.
        /// </summary>
        internal CachedInformationLinkElement(InformationModelCache cache, LibraryEntry item)
            : base(cache, item, Resources.InformationLinkElementDisplayName)
        {
            // The readonly fields are passed as out arguments. C# allows that only inside a
            // constructor, which is why every constructor calls Initialize this way instead of
            // Initialize assigning the fields itself.
            Initialize(out elements, out joins, out staticFilters, out promptableFilters, out issues, out joinDataSource, out sql, out namedParameterDefinitions, out transformation);
        }

        /// <summary>
        /// Builds the cache object straight from an in-memory element. Unlike Initiate, this path
        /// does not call base.Initiate.
        /// </summary>
        internal CachedInformationLinkElement(InformationModelCache cache, InformationLinkElement element)
            : base(cache, (InformationModelElement) element, Resources.InformationLinkElementDisplayName)
        {
            Initialize(out elements, out joins, out staticFilters, out promptableFilters, out issues, out joinDataSource, out sql, out namedParameterDefinitions, out transformation);

            // Events are held back while InitiateCore replaces the collections. Otherwise each
            // Replace would fire SetDirty and Elements_ListChanged, and the filter pruning would
            // read PromptableFilters mid-load.
            elements.SuppressEvents();
            joins.SuppressEvents();
            joinDataSource.SuppressEvents();
            staticFilters.SuppressEvents();
            promptableFilters.SuppressEvents();
            namedParameterDefinitions.SuppressEvents();

            // The same fill that Initiate uses. Missing references end up in issues, not in
            // exceptions.
            InitiateCore(element);

            elements.ResumeEvents();
            joins.ResumeEvents();
            joinDataSource.ResumeEvents();
            staticFilters.ResumeEvents();
            promptableFilters.ResumeEvents();
            namedParameterDefinitions.ResumeEvents();
        }

        /// <summary>
        /// A new, empty link under the given folder. With no elements, IsIncomplete is true until
        /// elements are added.
        /// </summary>
        public CachedInformationLinkElement(InformationModelCache cache, string name, CachedFolderElement parent)
            : base(cache, name, parent, ElementType.InformationLink, Resources.InformationLinkElementDisplayName)
        {
            Initialize(out elements, out joins, out staticFilters, out promptableFilters, out issues, out joinDataSource, out sql, out namedParameterDefinitions, out transformation);
        }

        /// <summary>
        /// A new link seeded with elements and joins. The last base argument is true when either
        /// sequence has at least one item. Enumerable.Any throws ArgumentNullException if either
        /// sequence is null.
        /// </summary>
        public CachedInformationLinkElement(InformationModelCache cache,
                                            string name, 
                                            IEnumerable<CachedModelElement> initialElements, 
                                            IEnumerable<CachedJoinElement> initialJoins, 
                                            CachedFolderElement parent)
            : base(cache, name, parent, ElementType.InformationLink, Resources.InformationLinkElementDisplayName, initialElements.Any() || initialJoins.Any())
        {
            Initialize(out elements, out joins, out staticFilters, out promptableFilters, out issues, out joinDataSource, out sql, out namedParameterDefinitions, out transformation, initialElements, initialJoins);
        }

        /// <summary>
        /// Convenience overload that starts with no elements and no joins.
        /// </summary>
        private void Initialize(out ReplaceableKeyedCollection<Guid, MutableElementReference> elements,
                                out CachedItemCollection<CachedJoinElement> joins,
                                out ReplaceableList<StaticFilter> staticFilters, 
                                out ReplaceableList<PromptableFilter> promptableFilters, 
                                out InformationLinkIssues issues, 
                                out CachedItemReference<CachedDataSource> joinDataSource, 
                                out Sql sql, 
                                out ReplaceableDictionary<string, Parameter> namedParameterDefinitions,
                                out InformationLinkTransformation transformation)
        {
            Initialize(out elements, out joins, out staticFilters, out promptableFilters, out issues, out joinDataSource, out sql, out namedParameterDefinitions, out transformation, new List<CachedModelElement>(), new List<CachedJoinElement>());
        }

        /// <summary>
        /// Creates every collection and wires its events. The register and deregister delegates
        /// tell each collection which item events count as a change to that item.
        /// </summary>
        private void Initialize(out ReplaceableKeyedCollection<Guid, MutableElementReference> elements, 
                                out CachedItemCollection<CachedJoinElement> joins,
                                out ReplaceableList<StaticFilter> staticFilters, 
                                out ReplaceableList<PromptableFilter> promptableFilters, 
                                out InformationLinkIssues issues, 
                                out CachedItemReference<CachedDataSource> joinDataSource,
                                out Sql sql, 
                                out ReplaceableDictionary<string, Parameter> namedParameterDefinitions, 
                                out InformationLinkTransformation transformation, 
                                IEnumerable<CachedModelElement> initialElements,
                                IEnumerable<CachedJoinElement> initialJoins)
        {
            var list = new List<MutableElementReference>();
            foreach (CachedModelElement element in initialElements)
            {
                // Each reference gets ElementRemoved as a callback, so deleting the underlying
                // model element later removes it from this link.
                list.Add(new MutableElementReference(element, ElementRemoved));
            }

            elements = new ReplaceableKeyedCollection<Guid, MutableElementReference>(
                list,
                ElementsKeyGetter,
                ElementsRegister,
                ElementsDeregister);

            // Adding or removing elements prunes filters and revalidates the pivot. Changes inside
            // an element, such as a hidden toggle or a path change, only revalidate the pivot.
            elements.ItemsChanged += Elements_ListChanged;
            elements.ItemChanged += Elements_ItemChanged;

            joins = new CachedItemCollection<CachedJoinElement>(initialJoins, JoinsRegister, JoinsDeRegister);

            // Only list changes to joins mark the link dirty. No ItemChanged handler is attached
            // to joins.
            joins.ItemsChanged += SetDirty;

            staticFilters = new ReplaceableList<StaticFilter>(
                FiltersRegister,
                FiltersDeregister);

            staticFilters.ItemsChanged += SetDirty;
            staticFilters.ItemChanged += SetDirty;

            promptableFilters = new ReplaceableList<PromptableFilter>(
                PromptsRegister,
                PromptsDeregister);

            // A prompt list change goes through PromptableFilters_ItemsChanged rather than
            // straight to SetDirty, so element prompt settings can be cleaned first.
            promptableFilters.ItemsChanged += PromptableFilters_ItemsChanged;
            promptableFilters.ItemChanged += SetDirty;

            issues = new InformationLinkIssues();

            issues.PropertyChanged += Issues_PropertyChanged;

            // Starts with no join data source. InitiateCore sets the real value.
            joinDataSource = new CachedItemReference<CachedDataSource>(null);

            joinDataSource.ItemChanged += SetDirty;

            // Case-insensitive keys, so ContainsKey in UpdateNamedParameterDefinitions matches
            // names regardless of case.
            namedParameterDefinitions = new ReplaceableDictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);

            namedParameterDefinitions.ItemsChanged += SetDirty;

            sql = new Sql();

            // Starts with no pivot transformation.
            transformation = null;
        }

        /// <summary>
        /// Collects the columns that still carry a prompt. It then calls
        /// CleanElementReferenceProperties on every other element reference. For example, if column
        /// A loses its prompt and column B keeps one, only A's reference is cleaned.
        /// </summary>
        private void PromptableFilters_ItemsChanged(object sender, EventArgs e)
        {
            Set<CachedModelElement> promptableElements = new Set<CachedModelElement>();
            foreach(PromptableFilter prompt in PromptableFilters)
            {
                promptableElements.Add(prompt.Column);
            }

            foreach(MutableElementReference elementReference in Elements)
            {
                if (!promptableElements.Contains(elementReference.Element))
                {
                    PromptableFilter.CleanElementReferenceProperties(elementReference);
                }
            }

            SetDirty();
        }

        #endregion

        /// <summary>
        /// Unhooks each handler before clearing. Clearing runs with events suppressed, so emptying
        /// the collections does not start pruning or SetDirty on an object being disposed.
        /// </summary>
        protected override void DisposeCore()
        {
            elements.ItemsChanged -= Elements_ListChanged;
            elements.ItemChanged -= Elements_ItemChanged;
            foreach (MutableElementReference element in elements)
            {
                // The ElementRemoved callback is detached before the reference is disposed, so a
                // late deletion notice cannot reach this object.
                element.DeregisterEventHandler(ElementRemoved);
                element.Dispose();
            }
            elements.SuppressEvents();
            elements.Clear();

            joins.ItemsChanged -= SetDirty;
            joins.Dispose();

            joinDataSource.ItemChanged -= SetDirty;

            staticFilters.ItemsChanged -= SetDirty;
            staticFilters.ItemChanged -= SetDirty;
            staticFilters.SuppressEvents();
            staticFilters.Clear();

            promptableFilters.ItemsChanged -= PromptableFilters_ItemsChanged;
            promptableFilters.ItemChanged -= SetDirty;
            promptableFilters.SuppressEvents();
            promptableFilters.Clear();

            namedParameterDefinitions.ItemsChanged -= SetDirty;

            issues.PropertyChanged -= SetDirty;

            base.DisposeCore();
        }

        /// <summary>
        /// Join renames and refreshes count as changes to the join.
        /// </summary>
        private static void JoinsRegister(CachedJoinElement j, EventHandler handler)
        {
            j.NameChanged += handler;
            j.Refreshed += handler;
        }

        private static void JoinsDeRegister(CachedJoinElement j, EventHandler handler)
        {
            j.NameChanged -= handler;
            j.Refreshed -= handler;
        }

        /// <summary>
        /// Any edit to a static filter's column, type, low or high bound or value list counts as a
        /// change to that filter.
        /// </summary>
        private static void FiltersRegister(StaticFilter f, EventHandler handler)
        {
            f.ColumnChanged += handler;
            f.FilterTypeChanged += handler;
            f.HighValueChanged += handler;
            f.LowValueChanged += handler;
            f.ValuesChanged += handler;
        }

        private static void FiltersDeregister(StaticFilter f, EventHandler handler)
        {
            f.ColumnChanged -= handler;
            f.FilterTypeChanged -= handler;
            f.HighValueChanged -= handler;
            f.LowValueChanged -= handler;
            f.ValuesChanged -= handler;
        }

        /// <summary>
        /// Only the mandatory flag, the maximum selections and the prompt type count as changes to
        /// a prompted filter.
        /// </summary>
        private static void PromptsRegister(PromptableFilter p, EventHandler handler)
        {
            p.IsMandatoryChanged += handler;
            p.MaxSelectionsChanged += handler;
            p.PromptTypeChanged += handler;
        }

        private static void PromptsDeregister(PromptableFilter p, EventHandler handler)
        {
            p.IsMandatoryChanged -= handler;
            p.MaxSelectionsChanged -= handler;
            p.PromptTypeChanged -= handler;
        }

        /// <summary>
        /// An element reference changes when its model element is refreshed or moved, or when its
        /// hidden flag flips.
        /// </summary>
        private static void ElementsRegister(MutableElementReference r, EventHandler handler)
        {
            r.Element.Refreshed += handler;
            r.Element.PathChanged += handler;
            r.HiddenChanged += handler;
        }

        /// <summary>
        /// This is an instance method, unlike the other helpers, because it also detaches this
        /// object's ElementRemoved callback.
        /// </summary>
        private void ElementsDeregister(MutableElementReference r, EventHandler handler)
        {
            if (r.Element != null) // For convenience, MutableElementReference.Element is set to null when the model element is deleted.
            {
                r.Element.Refreshed -= handler;
                r.Element.PathChanged -= handler;
            }

            r.HiddenChanged -= handler;
            r.DeregisterEventHandler(ElementRemoved);
        }

        /// <summary>
        /// Collection key. Reading Element here assumes the reference still points at a live
        /// element when it is keyed.
        /// </summary>
        private static Guid ElementsKeyGetter(MutableElementReference r)
        {
            return r.Element.Id;
        }

        /// <summary>
        /// Reloads the link from a stored element with list events suppressed, so the bulk Replace
        /// calls do not mark the link dirty or prune filters.
        /// </summary>
        protected override void Initiate(InformationModelElement informationModelElement)
        {
            elements.SuppressEvents();
            joins.SuppressEvents();

            staticFilters.SuppressEvents();
            promptableFilters.SuppressEvents();

            namedParameterDefinitions.SuppressEvents();

            InitiateCore(informationModelElement);

            // Runs after InitiateCore and before events resume, so base-class loading also happens
            // without these collection events.
            base.Initiate(informationModelElement);

            elements.ResumeEvents();
            joins.ResumeEvents();

            staticFilters.ResumeEvents();
            promptableFilters.ResumeEvents();

            namedParameterDefinitions.ResumeEvents();
        }

        /// <summary>
        /// Rebuilds every collection from the stored element. Lookups that fail are recorded in
        /// issues, and the failed entries are dropped instead of causing an error.
        /// </summary>
        private void InitiateCore(InformationModelElement informationModelElement)
        {
            InformationLinkElement informationLinkElement = (InformationLinkElement)informationModelElement;

            transformation = informationLinkElement.Transformation;

            // Pre-procedure, ordinary and post-procedure ids are gathered into one list, so the
            // cache is asked once for all of them.
            List<Guid> referencedElements = new List<Guid>();
            referencedElements.AddRange(informationLinkElement.PreProcedureReferences);
            foreach (ElementReference element in informationLinkElement.ElementReferences)
            {
                referencedElements.Add(element.ElementId);
            }
            referencedElements.AddRange(informationLinkElement.PostProcedureReferences);

            List<CachedModelElement> cachedElements = new List<CachedModelElement>(Cache.GetCachedElements(referencedElements));

            Dictionary<Guid, CachedModelElement> elementLookup = new Dictionary<Guid, CachedModelElement>();
            foreach (CachedModelElement element in cachedElements)
            {
                // Dictionary.Add throws if GetCachedElements returns the same id twice.
                elementLookup.Add(element.Id, element);
            }

            List<MutableElementReference> newElements = new List<MutableElementReference>();

            // Pre- and post-procedures are stored as bare ids, so their references are made
            // without per-reference settings. Ordinary references below keep their stored
            // ElementReference.
            foreach (Guid referenceId in informationLinkElement.PreProcedureReferences)
            {
                CachedModelElement cachedElement = null;
                if (elementLookup.TryGetValue(referenceId, out cachedElement))
                {
                    MutableElementReference reference = new MutableElementReference(cachedElement, ElementRemoved);
                    // Hiding or showing a loaded element marks the link dirty directly.
                    reference.HiddenChanged += SetDirty;
                    newElements.Add(reference);
                }
                else
                {
                    // An unresolved id is left out of the link and listed in MissingElements, so
                    // the issues object reports it.
                    issues.MissingElements.Add(referenceId);
                }
            }

            foreach (ElementReference reference in informationLinkElement.ElementReferences)
            {
                CachedModelElement cachedElement = null;
                if (elementLookup.TryGetValue(reference.ElementId, out cachedElement))
                {
                    MutableElementReference newReference = new MutableElementReference(cachedElement, reference, ElementRemoved);
                    newReference.HiddenChanged += SetDirty;
                    newElements.Add(newReference);
                }
                else
                {
                    issues.MissingElements.Add(reference.ElementId);
                }
            }

            foreach (Guid referenceId in informationLinkElement.PostProcedureReferences)
            {
                CachedModelElement cachedElement = null;
                if (elementLookup.TryGetValue(referenceId, out cachedElement))
                {
                    MutableElementReference reference = new MutableElementReference(cachedElement, ElementRemoved);
                    reference.HiddenChanged += SetDirty;
                    newElements.Add(reference);
                }
                else
                {
                    issues.MissingElements.Add(referenceId);
                }
            }

            // Elements are replaced before any filter is rebuilt, because both filter loops below
            // check column membership against this collection.
            elements.Replace(newElements);

            // Checked against the freshly loaded elements. Hidden elements count as absent.
            ValidateTransformation();

            // Add filters now when we have any missing columns
            List<StaticFilter> newStaticFilters = new List<StaticFilter>();
            // A static filter survives only if its column is in the link and
            // Cache.ApplicableFilters has a device of the same prompt type. For example, a filter
            // on a column that failed to load sets IsFilteredColumnMissing and is dropped.
            foreach (Parameter parameter in informationLinkElement.StaticFilters)
            {
                if (!elements.ContainsKey(parameter.ElementId))
                {
                    issues.IsFilteredColumnMissing = true;
                }
                else
                {
                    bool apply = false;
                    foreach (PromptDeviceFactoryBase applicablePrompt in Cache.ApplicableFilters)
                    {
                        if (applicablePrompt.PromptType.Equals(parameter.PromptType))
                        {
                            apply = true;
                            break;
                        }
                    }

                    if (!apply)
                    {
                        issues.IsFilterDeviceMissing = true;
                    }
                    else
                    {
                        newStaticFilters.Add(new StaticFilter(parameter, this));
                    }
                }
            }
            ((ReplaceableCollection<StaticFilter>)staticFilters).Replace(newStaticFilters);

            List<PromptableFilter> newPromptableFilters = new List<PromptableFilter>();
            foreach (Parameter parameter in informationLinkElement.PromptableFilters)
            {
                MutableElementReference elementReference = null;
                // TryGetValue also gives the element reference that the new PromptableFilter
                // wraps.
                if (!elements.TryGetValue(parameter.ElementId, out elementReference))
                {
                    issues.IsPromptedColumnMissing = true;
                }
                else
                {
                    PromptDeviceFactoryBase applicablePrompt = null;
                    // The element is cast to CachedColumnElement. The first applicable device
                    // whose prompt type matches the stored one is used.
                    foreach (PromptDeviceFactoryBase appPrompt in GetApplicablePrompts((CachedColumnElement)elementReference.Element))
                    {
                        if (appPrompt.PromptType.Equals(parameter.PromptType))
                        {
                            applicablePrompt = appPrompt;
                            break;
                        }
                    }

                    if (applicablePrompt == null)
                    {
                        issues.IsPromptDeviceMissing = true;
                    }
                    else
                    {
                        newPromptableFilters.Add(new PromptableFilter(elementReference, applicablePrompt));
                    }
                }
            }
            ((ReplaceableCollection<PromptableFilter>)promptableFilters).Replace(newPromptableFilters);

            // Each returned element is treated as a join. The foreach cast throws
            // InvalidCastException if the cache returns something else.
            IList<CachedModelElement> referencedJoins = Cache.GetCachedElements(informationLinkElement.JoinReferences);
            List<CachedJoinElement> newJoins = new List<CachedJoinElement>();
            foreach (CachedJoinElement join in referencedJoins)
            {
                newJoins.Add(join);
            }
            joins.Replace(newJoins);

            // A new Sql object built from the stored SQL.
            sql = new Sql(informationLinkElement.Sql);

            CachedDataSource ds = null;

            // Guid.Empty means no join data source, and ds stays null. An id that is not already
            // cached is loaded through Manager and added to the cache, so later links share the
            // same instance.
            if (informationLinkElement.JoinDataSourceId != Guid.Empty &&
                !Cache.TryGetElement(informationLinkElement.JoinDataSourceId, out ds))
            {
                ds = new CachedDataSource(Cache, (DataSourceInformationElement)Manager.LoadElement(informationLinkElement.JoinDataSourceId));
                Cache.Add(ds);
            }

            joinDataSource.Value = ds;

            // Replace swaps the whole set, so definitions not in the stored element are gone
            // afterwards.
            namedParameterDefinitions.Replace(informationLinkElement.NamedParameterDefinitions);

            cacheSettings = informationLinkElement.CacheSettings;
        }

        /// <summary>
        /// Callback registered on each MutableElementReference. It acts only when the reference's
        /// value has become null, meaning its model element was deleted. It then removes the entry
        /// by the old element's Id, which fires Elements_ListChanged and prunes filters on that
        /// column.
        /// </summary>
        internal void ElementRemoved(object sender, CachedItemChangedEventArgs args)
        {
            if (((CachedItemReference<CachedModelElement>) sender).Value == null)
            {
                Elements.Remove(args.OldValue.Id);
            }
        }

        /// <summary>
        /// A link with no elements counts as incomplete. Reading Elements loads the link first.
        /// </summary>
        public override bool IsIncomplete
        {
            get { return Elements.Count == 0; }
        }

        /// <summary>
        /// Builds a copy with empty id and parent id. It then removes the
        /// "InformationLinkReference" property from the result, so the copy carries no link back to
        /// this element.
        /// </summary>
        internal InformationModelElement BuildUnreferenced()
        {
            InformationModelElement element = BuildCore(Guid.Empty, Guid.Empty);

            // Remove the InformationLinkReference value during copy
            element.Properties.Remove("InformationLinkReference");

            return element;
        }

        /// <summary>
        /// Turns the cached state back into an InformationLinkElement. The SQL comes from the sql
        /// field as it stands, not from a fresh GetSql call.
        /// </summary>
        protected override InformationModelElement BuildCore(Guid id, Guid parentId)
        {
            List<InformationLinkSql> newSql = new List<InformationLinkSql>();
            foreach (SqlPart part in sql)
            {
                newSql.Add(part.Build());
            }

            List<ElementReference> sourceElements = new List<ElementReference>();
            List<Guid> preProcedures = new List<Guid>();
            List<Guid> postProcedures = new List<Guid>();

            // Elements are sorted back into three lists. Columns, filters and query procedures
            // become element references, pre-procedures become pre ids, and every other procedure
            // type becomes a post id. Any other element type throws NotSupported.
            foreach (MutableElementReference element in Elements)
            {
                switch (element.Element.ElementType)
                {
                    case ElementType.Column:
                    case ElementType.Filter:
                        sourceElements.Add(element.Build());
                        break;

                    case ElementType.Procedure:
                        CachedProcedureElement procedure = element.Element as CachedProcedureElement;

                        if (procedure.ProcedureType == ProcedureType.Query)
                        {
                            sourceElements.Add(element.Build());
                        }
                        else if (procedure.ProcedureType == ProcedureType.Pre)
                        {
                            preProcedures.Add(element.Element.Id);
                        }
                        else
                        {
                            postProcedures.Add(element.Element.Id);
                        }
                        break;
                    default:
                        throw ExceptionHelper.NotSupported("{0} is not a supported element", element.Element.ElementType);
                }
            }

            List<Guid> joinGuids = new List<Guid>();
            foreach (CachedJoinElement join in Joins)
            {
                joinGuids.Add(join.Id);
            }

            // Static filters that fail IsValidFilter are left out of the built element without an
            // error. Prompted filters are always built.
            List<Parameter> newStaticFilters = new List<Parameter>();
            foreach (StaticFilter filter in StaticFilters)
            {
                if (filter.IsValidFilter)
                {
                    newStaticFilters.Add(filter.Parameter);
                }
            }

            List<Parameter> newPromptableFilters = new List<Parameter>();
            foreach (PromptableFilter filter in PromptableFilters)
            {
                newPromptableFilters.Add(filter.Build());
            }

            return new InformationLinkElement(
                sourceElements,
                preProcedures,
                postProcedures,
                joinGuids,
                transformation,
                newSql,
                joinDataSource.Value != null ? joinDataSource.Value.Id : Guid.Empty,
                newStaticFilters,
                newPromptableFilters,
                namedParameterDefinitions,
                id,
                Name,
                Description,
                Properties,
                parentId,
                cacheSettings);
        }

        /// <summary>
        /// Raised with this link as sender whenever the issues object reports a property change.
        /// </summary>
        public event EventHandler IssuesChanged;

        [DoNotUseOutsideAssembly]
        public IList <PromptDeviceFactoryBase> GetApplicablePrompts(CachedColumnElement column)
        {
            List<PromptDeviceFactoryBase> filters = new List<PromptDeviceFactoryBase>();
            foreach (PromptDeviceFactoryBase appPrompt in Cache.AllPromptDevices)
            {
                if (appPrompt.IsFilterPrompt)
                {
                    if (appPrompt.SupportsDataType(column.DataType.ToString()))
                    {
                        filters.Add(appPrompt);
                    }
                }
            }
            return filters;
        }

        public override Bitmap Icon
        {
            get
            {
                return Resources.InformationLinkElement;
            }
        }

        /// <summary>
        /// Loads the link on first access, so callers always see populated elements.
        /// </summary>
        public ReplaceableKeyedCollection<Guid, MutableElementReference> Elements
        {
            get
            {
                LoadIfNecessary();
                return elements;
            }
        }

        /// <summary>
        /// Builds the whole link and asks Manager to generate its SQL. The result replaces the
        /// cached sql field without marking the link dirty. Because BuildCore uses the current sql
        /// field, any modifications already in it are part of the request.
        /// </summary>
        public Sql GetSql()
        {
            LoadIfNecessary();
            sql = new Sql(Manager.GetSql((InformationLinkElement)Build()));
            return sql;
        }

        /// <summary>
        /// Compares by reference. Editing the current Sql instance in place and passing it back
        /// does not mark the link dirty.
        /// </summary>
        public void SetSql(Sql sql)
        {
            if (!ReferenceEquals(this.sql, sql))
            {
                this.sql = sql;
                SetDirty();
            }
        }

        public CachedItemCollection<CachedJoinElement> Joins
        {
            get
            {
                LoadIfNecessary();
                return joins;
            }
        }

        public ReplaceableList<StaticFilter> StaticFilters
        {
            get
            {
                LoadIfNecessary();
                return staticFilters;
            }
        }

        public ReplaceableList<PromptableFilter> PromptableFilters
        {
            get
            {
                LoadIfNecessary();
                return promptableFilters;
            }
        }

        /// <summary>
        /// Starts from all columns, hidden ones included. It removes those that already have a
        /// static filter, then Blob and Clob columns. For example, columns A, B (Blob) and C with a
        /// static filter on A leave only C. A second GetColumns list drives the Blob/Clob loop, so
        /// the list being returned is never changed while it is enumerated.
        /// </summary>
        public IList<CachedColumnElement> GetPossibleStaticFilterColumns()
        {
            IList<CachedColumnElement> columns = GetColumns();
            foreach (StaticFilter filter in StaticFilters)
            {
                columns.Remove(filter.Column);
            }

            // filtering on a BLOB/CLOB is never a good idea
            foreach (CachedColumnElement column in GetColumns())
            {
                if (column.DataType == ColumnElementDataType.Blob || column.DataType == ColumnElementDataType.Clob)
                {
                    columns.Remove(column);
                }
            }

            return columns;
        }

        /// <summary>
        /// Visible columns are offered as they are. For procedures, every result column is offered,
        /// and the hidden flag is not checked for them. Filter elements are never offered.
        /// </summary>
        public IList<IPivotableColumn> GetPossiblePivotColumns()
        {
            List<IPivotableColumn> pivotableColumns = new List<IPivotableColumn>();
            foreach (MutableElementReference element in Elements)
            {
                if (element.Element.ElementType == ElementType.Column && !element.Hidden)
                {
                    pivotableColumns.Add((CachedColumnElement)element.Element);
                }
                else if (element.Element.ElementType.Equals(ElementType.Procedure))
                {
                    foreach (MutableProcedureResultColumn pRCE in ((CachedProcedureElement) element.Element).ResultColumns)
                    {
                        pivotableColumns.Add(pRCE);
                    }
                }
            }
            return pivotableColumns;
        }

        /// <summary>
        /// Same rules as GetPossibleStaticFilterColumns, but it excludes columns that already have
        /// a prompted filter.
        /// </summary>
        public IList<CachedColumnElement> GetPossiblePromptableFilterColumns()
        {
            IList<CachedColumnElement> columns = GetColumns();
            foreach (PromptableFilter filter in PromptableFilters)
            {
                columns.Remove(filter.Column);
            }

            // filtering on a BLOB/CLOB is never a good idea
            foreach (CachedColumnElement column in GetColumns())
            {
                if (column.DataType == ColumnElementDataType.Blob || column.DataType == ColumnElementDataType.Clob)
                {
                    columns.Remove(column);
                }
            }

            return columns;
        }

        public InformationLinkTransformation Transformation
        {
            get
            {
                LoadIfNecessary();
                return transformation;
            }
            // Compares by reference. On a change, the invalid-pivot flag is cleared rather than
            // recomputed, then the link is marked dirty and TransformationChanged fires.
            // ValidateTransformation next recomputes the flag when elements change.
            set
            {
                if (!ReferenceEquals(transformation, value))
                {
                    transformation = value;
                    issues.IsPivotTransformationInvalid = false;

                    SetDirty();

                    if (TransformationChanged != null)
                    {
                        TransformationChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Does not load the link first. The setter marks the link dirty even when the same value
        /// is assigned.
        /// </summary>
        public InformationLinkCacheSettings CacheSettings
        {
            get
            {
                return cacheSettings;
            }
            set
            {
                cacheSettings = value;
                SetDirty();
            }
        }

        public event EventHandler TransformationChanged;

        public InformationLinkIssues Issues
        {
            get
            {
                LoadIfNecessary();
                return issues;
            }
        }

        public CachedItemReference<CachedDataSource> JoinDataSource
        {
            get
            {
                LoadIfNecessary();
                return joinDataSource;
            }
        }

        /// <summary>
        /// True as soon as any SQL part has a modified query or at least one modified pre- or
        /// post-command. It reads the sql field without loading, so an empty Sql gives false.
        /// </summary>
        public bool SqlModified
        {
            get
            {
                foreach (SqlPart part in sql)
                {
                    if (!string.IsNullOrEmpty(part.ModifiedQuery) || part.ModifiedPreCommands.Count > 0 ||
                        part.ModifiedPostCommands.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Exposed as a plain IDictionary, so callers can edit it. Additions and removals mark the
        /// link dirty through the ItemsChanged handler.
        /// </summary>
        public IDictionary<string, Parameter> NamedParameterDefinitions
        {
            get
            {
                LoadIfNecessary();
                return namedParameterDefinitions;
            }
        }

        /// <summary>
        /// A null model gives false rather than an exception.
        /// </summary>
        public bool ElementIncluded(CachedModelElement model)
        {
            return model != null && Elements.ContainsKey(model.Id);
        }

        /// <summary>
        /// Uses the first applicable prompt device for the column. If no device supports its data
        /// type, indexing the empty list throws ArgumentOutOfRangeException. The filter is returned
        /// but not added, so the caller must add it to PromptableFilters.
        /// </summary>
        public PromptableFilter CreatePromptableFilter(CachedColumnElement column)
        {
            MutableElementReference elementReference = null;
            if (!Elements.TryGetValue(column.Id, out elementReference))
            {
                throw new ArgumentException("Cannot add a prompt using a column that is not part of the Information Link.");
            }

            return new PromptableFilter(elementReference, GetApplicablePrompts(column)[0]);
        }

        /// <summary>
        /// Makes a static filter whose parameter data type is converted from the column's data
        /// type. The column must already be in the link. The filter is not added to StaticFilters.
        /// </summary>
        public StaticFilter CreateStaticFilter(CachedColumnElement column)
        {
            Robustness.ValidateArgumentNotNull("column", column);
            if (!ElementIncluded(column))
            {
                throw new ArgumentException("Cannot add a prompt using a column that is not part of the Information Link.");
            }

            return new StaticFilter(
                new Parameter
                {
                    DataType = DataTypes.ConvertToDataSourceDataType(column.DataType)
                },
                this) {Column = column};
        }

        /// <summary>
        /// With no elements, all definitions are dropped. Otherwise the link is built and Manager
        /// is asked which parameter names it references. For example, references {A, B} against
        /// definitions {B, C} add a default definition for A, remove C, and mark the link dirty
        /// once.
        /// </summary>
        public void UpdateNamedParameterDefinitions()
        {
            if (Elements.Count == 0)
            {
                if (NamedParameterDefinitions.Count > 0)
                {
                    namedParameterDefinitions.Clear();
                    SetDirty();
                }
                return;
            }

            var params1 = NamedParameterDefinitions;
            if (Elements.Count == 0)
            {
                if (params1.Count > 0)
                {
                    params1.Clear();
                    SetDirty();
                }
                return;
            }

            bool dirty = false;

            Set<string> names = Manager.GetNamedParameterReferences((InformationLinkElement)Build());
            foreach (string name in names)
            {
                if (!params1.ContainsKey(name))
                {
                    Parameter p = Parameter.CreateDefaultNamedParameterDefinition(name);
                    params1.Add(name, p);
                    dirty = true;
                }
            }

            // The keys are copied first, because removing entries while enumerating the live key
            // collection would throw.
            foreach (string name in new List<string>(params1.Keys))
            {
                if (!names.Contains(name))
                {
                    params1.Remove(name);
                    dirty = true;
                }
            }

            if (dirty)
            {
                 SetDirty();
            }
        }

        /// <summary>
        /// Returns a new list each call, holding only column elements in element order. Filters and
        /// procedures are skipped.
        /// </summary>
        public IList<CachedColumnElement> GetColumns()
        {
            var columns = new List<CachedColumnElement>();

            foreach (MutableElementReference element in Elements)
            {
                if (element.Element.ElementType == ElementType.Column)
                {
                    columns.Add((CachedColumnElement) element.Element);
                }
            }

            return columns;
        }

        /// <summary>
        /// Turns any issues change into IssuesChanged, so listeners only need to watch this link.
        /// </summary>
        private void Issues_PropertyChanged(object sender, EventArgs e)
        {
            if (IssuesChanged != null)
            {
                IssuesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// After elements are added or removed, the pivot is revalidated and any filter whose
        /// column left the link is removed. For example, removing column A also removes static and
        /// prompted filters on A.
        /// </summary>
        private void Elements_ListChanged(object sender, EventArgs e)
        {
            ValidateTransformation();

            PromptableFilters.RemoveAll(f => !ElementIncluded(f.Column));
            StaticFilters.RemoveAll(f => !ElementIncluded(f.Column));
            SetDirty();
        }

        /// <summary>
        /// Changes inside an element, such as hiding it, only affect which ids the pivot may use,
        /// so this handler only revalidates.
        /// </summary>
        private void Elements_ItemChanged(object sender, EventArgs e)
        {
            ValidateTransformation();
        }

        /// <summary>
        /// Reads the elements field rather than Elements, so calling it from InitiateCore mid-load
        /// does not start another load.
        /// </summary>
        private void ValidateTransformation()
        {
            Set<Guid> elementSet = new Set<Guid>();
            foreach (MutableElementReference element in elements)
            {
                if (!element.Hidden)
                {
                    elementSet.Add(element.Element.Id);
                }
            }

            // The pivot is invalid only when a transformation exists and needs an element missing
            // from the visible-id set. A null transformation is always valid.
            issues.IsPivotTransformationInvalid = transformation != null && transformation.IsNeededElementMissing(elementSet);
        }
    }
}
