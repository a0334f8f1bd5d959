/*
 * Holds a cube's metadata in two dictionaries keyed by UniqueIdentifier: one for dimensions and
 * one shared by measures, hierarchies, levels, dimension properties and named sets. Typed views
 * and lookups filter the shared dictionary by runtime type. A lookup returns null both when the
 * identifier is unknown and when it belongs to another kind. Because the other kinds share one
 * dictionary, each identifier can belong to only one of them, while a dimension may share its
 * identifier with a hierarchy.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    internal abstract class MetadataContainer : AdapterSchemaInfo
    {
        #region Abstract methods

        /// <summary>
        /// Creates a new MdxTranslationEnvironment based on this metadata container instance.
        /// </summary>
        /// <returns>A new MdxTranslationEnvironment.</returns>
        public abstract MdxTranslationEnvironment CreateMdxTranslationEnvironment();

        #endregion Abstract methods

        #region Reflection methods

        /// <summary>
        /// A live view over the dimension dictionary's values in that dictionary's order; the
        /// serializers sort it when they need a stable order.
        /// </summary>
        public IEnumerable<MdolapDimensionMetadata> Dimensions
        {
            get { return this.dimensions.Values; }
        }

        public IEnumerable<MdolapMeasureMetadata> Measures
        {
            // Measures and NamedSets are lazy and re-filter the dictionary on each enumeration, so
            // adding or removing entities during that enumeration throws
            // InvalidOperationException. Hierarchies and MemberProperties copy into a list first
            // and are not affected.
            get { return this.entities.Values.Where(e => e is MdolapMeasureMetadata).Cast<MdolapMeasureMetadata>(); }
        }

        public IEnumerable<MdolapHierarchyMetadata> Hierarchies
        {
            get { return this.entities.Values.Where(e => e is MdolapHierarchyMetadata).Cast<MdolapHierarchyMetadata>().ToList(); }
        }

        public IEnumerable<MdolapMemberPropertyMetadata> MemberProperties
        {
            get { return this.entities.Values.Where(e => e is MdolapMemberPropertyMetadata).Cast<MdolapMemberPropertyMetadata>().ToList(); }
        }

        public IEnumerable<MdolapNamedSetMetadata> NamedSets
        {
            get { return this.entities.Values.Where(e => e is MdolapNamedSetMetadata).Cast<MdolapNamedSetMetadata>(); }
        }

        /// <summary>
        /// Returns the entity of any kind, or null if it is absent; a null identifier makes the
        /// dictionary throw ArgumentNullException.
        /// </summary>
        public MdxEntity LookUp(string identifier)
        {
            MdxEntity result;
            return this.entities.TryGetValue(identifier, out result) ? result : null;
        }

        /// <summary>
        /// Looks up a measure.
        /// </summary>
        /// <param name="measureIdentifier">Identifier of the measure to look up.</param>
        /// <returns>The specified measure, or null if not found.</returns>
        public MeasureDefinition LookUpMeasure(string measureIdentifier)
        {
            MdxEntity result;
            // The as-cast turns a hit of another kind into null, so an identifier naming a
            // hierarchy yields null here rather than an exception.
            return this.entities.TryGetValue(measureIdentifier, out result) ? result as MeasureDefinition : null;
        }

        public void AddMeasure(MeasureDefinition measure)
        {
            Add(measure);
        }

        public MdolapDimensionMetadata LookUpDimension(string dimensionIdentifier)
        {
            MdolapDimensionMetadata result;
            return this.dimensions.TryGetValue(dimensionIdentifier, out result) ? result : null;
        }

        public void AddDimension(MdolapDimensionMetadata dimension)
        {
            // Throws ArgumentException if a dimension with the same identifier is already present;
            // hierarchies live in the other dictionary and do not clash.
            this.dimensions.Add(dimension.UniqueIdentifier, dimension);
        }

        public HierarchyDefinition LookUpHierarchy(string hierarchyIdentifier)
        {
            MdxEntity result;
            return this.entities.TryGetValue(hierarchyIdentifier, out result) ? result as HierarchyDefinition : null;
        }

        public void AddHierarchy(HierarchyDefinition hierarchy)
        {
            Add(hierarchy);
        }

        public HierarchyLevelDefinition LookUpLevel(string levelIdentifier)
        {
            MdxEntity result;
            return this.entities.TryGetValue(levelIdentifier, out result) ? result as HierarchyLevelDefinition : null;
        }

        public void AddLevel(HierarchyLevelDefinition level)
        {
            Add(level);
        }

        public DimensionPropertyDefinition LookUpDimensionProperty(string dimensionPropertyIdentifier)
        {
            MdxEntity result;
            return this.entities.TryGetValue(dimensionPropertyIdentifier, out result) ? result as DimensionPropertyDefinition : null;
        }

        public void AddDimensionProperty(DimensionPropertyDefinition dimensionProperty)
        {
            Add(dimensionProperty);
        }

        public void AddNamedSet(MdolapNamedSetMetadata namedSet)
        {
            Add(namedSet);
        }

        internal MdolapNamedSetMetadata LookUpNamedSet(string namedSetIdentifier)
        {
            MdxEntity result;
            return this.entities.TryGetValue(namedSetIdentifier, out result) ? result as MdolapNamedSetMetadata : null;
        }

        protected void RemoveNamedSet(MdolapNamedSetMetadata namedSet)
        {
            Remove(namedSet);
        }
        #endregion Reflection methods

        #region Protected and private methods

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate identifier whatever the kinds of
        /// the two entities, so, for example, a measure and a named set cannot share one.
        /// </summary>
        protected void Add(MdxEntity entity)
        {
            this.entities.Add(entity.UniqueIdentifier, entity);
        }

        protected void Remove(MdxEntity entity)
        {
            // Removing an identifier that is not present does nothing.
            this.entities.Remove(entity.UniqueIdentifier);
        }

        #endregion Protected and private methods

        #region Private fields

        private readonly Dictionary<string, MdolapDimensionMetadata> dimensions = new Dictionary<string, MdolapDimensionMetadata>();
        /// <summary>
        /// Holds every entity except dimensions; all the typed Add and LookUp methods above go
        /// through this one map.
        /// </summary>
        private readonly Dictionary<string, MdxEntity> entities = new Dictionary<string, MdxEntity>();

        #endregion Private fields
    }
}
