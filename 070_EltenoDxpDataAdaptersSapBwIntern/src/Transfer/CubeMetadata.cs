/*
 * Describes a cube and converts it to and from a binary stream without a tag byte. The data is its
 * flags, descriptive strings, six arrays of child metadata and a cache-data string. WriteOn and
 * the reading constructor must use the same field order: two booleans, nine strings, then for key
 * figures, dimensions, hierarchies, levels, variables and dimension properties an Int32 count
 * followed by that many child records, and finally the cache data. Each child type reads and
 * writes its own fields, so this class controls only the counts and the sequence.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class CubeMetadata
    {
        /// <summary>
        /// Leaves every property at its default, including null arrays, which WriteOn writes as
        /// empty collections.
        /// </summary>
        public CubeMetadata()
        {
        }

        internal CubeMetadata(BinaryReader reader)
        {
            IsSapBwDimensionsIncluded = reader.ReadBoolean();
            IsTimeDependent           = reader.ReadBoolean();

            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();
            Description = reader.ReadString();
            CubeType = reader.ReadString();
            CreatedTime = reader.ReadString();
            SchemaModificationTime = reader.ReadString();
            SchemaModificationUser = reader.ReadString();
            DataModificationTime = reader.ReadString();
            DataModificationUser = reader.ReadString();

            // Each array is sized from the count before it and filled in stream order. A count of
            // zero gives an empty array, not null.
            int kfc = reader.ReadInt32();
            KeyFigures = new KeyFigureMetadata[kfc];
            for (int i = 0 ; i < kfc ; i++)
            {
                KeyFigures[i] = new KeyFigureMetadata(reader);
            }

            int dimc = reader.ReadInt32();
            Dimensions = new DimensionMetadata[dimc];
            for (int i = 0 ; i < dimc ; i++)
            {
                Dimensions[i] = new DimensionMetadata(reader);
            }

            int hierc = reader.ReadInt32();
            Hierarchies = new HierarchyMetadata[hierc];
            for (int i = 0 ; i < hierc ; i++)
            {
                Hierarchies[i] = new HierarchyMetadata(reader);
            }

            int levelc = reader.ReadInt32();
            Levels = new LevelMetadata[levelc];
            for (int i = 0 ; i < levelc ; i++)
            {
                Levels[i] = new LevelMetadata(reader);
            }

            int varc = reader.ReadInt32();
            Variables = new VariableMetadata[varc];
            for (int i = 0 ; i < varc ; i++)
            {
                Variables[i] = new VariableMetadata(reader);
            }

            int dimpc = reader.ReadInt32();
            DimensionProperties = new DimensionPropertyMetadata[dimpc];
            for (int i = 0 ; i < dimpc ; i++)
            {
                DimensionProperties[i] = new DimensionPropertyMetadata(reader);
            }

            // Cache data is the last field of the record, so once it is read the reader is past
            // this cube's data.
            CacheData = reader.ReadString();
        }

        #region Public properties

        /// <summary>
        /// Properties have public setters so a caller can fill an instance made with the
        /// parameterless constructor and then call WriteOn.
        /// </summary>
        public bool IsSapBwDimensionsIncluded { get; set; }

        public bool IsTimeDependent { get; set; }

        public String CatalogName { get; set; }

        public String CubeName { get; set; }

        public String Description { get; set; }

        public String CubeType { get; set; }

        public String CreatedTime { get; set; }

        public String SchemaModificationTime { get; set; }

        public String SchemaModificationUser { get; set; }

        public String DataModificationTime { get; set; }

        public String DataModificationUser { get; set; }

        public KeyFigureMetadata[] KeyFigures { get; set; }

        public DimensionMetadata[] Dimensions { get; set; }

        public HierarchyMetadata[] Hierarchies { get; set; }

        public LevelMetadata[] Levels { get; set; }

        public VariableMetadata[] Variables { get; set; }

        public DimensionPropertyMetadata[] DimensionProperties { get; set; }

        public String CacheData { get; set; }

        #endregion

        /// <summary>
        /// Null strings become empty strings, and null arrays are written as a count of 0 with no
        /// elements. Reading back therefore gives empty strings and empty arrays rather than nulls.
        /// </summary>
        public void WriteOn(BinaryWriter writer)
        {
            writer.Write(IsSapBwDimensionsIncluded);
            writer.Write(IsTimeDependent);

            writer.Write(CatalogName ?? String.Empty);
            writer.Write(CubeName ?? String.Empty);
            writer.Write(Description ?? String.Empty);
            writer.Write(CubeType ?? String.Empty);
            writer.Write(CreatedTime ?? String.Empty);
            writer.Write(SchemaModificationTime ?? String.Empty);
            writer.Write(SchemaModificationUser ?? String.Empty);
            writer.Write(DataModificationTime ?? String.Empty);
            writer.Write(DataModificationUser ?? String.Empty);

            // For example, three key figures write the count 3 followed by three records, each
            // from that element's own WriteOn. The elements themselves must be non-null, because
            // each one is called directly.
            writer.Write(KeyFigures?.Length ?? 0);
            if (KeyFigures != null)
            {
                foreach (var keyfig in KeyFigures)
                {
                    keyfig.WriteOn(writer);
                }
            }

            writer.Write(Dimensions?.Length ?? 0);
            if (Dimensions != null)
            {
                foreach (var dim in Dimensions)
                {
                    dim.WriteOn(writer);
                }
            }

            writer.Write(Hierarchies?.Length ?? 0);
            if (Hierarchies != null)
            {
                foreach (var hier in Hierarchies)
                {
                    hier.WriteOn(writer);
                }
            }

            writer.Write(Levels?.Length ?? 0);
            if (Levels != null)
            {
                foreach (var level in Levels)
                {
                    level.WriteOn(writer);
                }
            }

            writer.Write(Variables?.Length ?? 0);
            if (Variables != null)
            {
                foreach (var variable in Variables)
                {
                    variable.WriteOn(writer);
                }
            }

            writer.Write(DimensionProperties?.Length ?? 0);
            if (DimensionProperties != null)
            {
                foreach (var dimprop in DimensionProperties)
                {
                    dimprop.WriteOn(writer);
                }
            }

            // CacheData must stay last to match the reading constructor.
            writer.Write(CacheData ?? String.Empty);
        }
    }
}
