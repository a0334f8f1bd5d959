/*
 * Holds the rows and named hierarchy node lists read for a mod, and writes them to JSON through a
 * nested write-only converter attached by attribute. The converter emits an object with a "rows"
 * array of per-row cell arrays, each cell written according to the matching entry in ColumnTypes.
 * It also emits a "hierarchies" array of objects, each with a name and its nodes. A property is
 * left out when its collection is empty, so an empty chunk serializes as {}, and deserializing
 * always throws.
 */
namespace Elteno.Dxp.Web.Mods
{
	using System;
	using System.Collections.Generic;

	using Newtonsoft.Json;

	/// <summary>
	/// Encapsulates a chunk of rows read.
	/// </summary>
	[JsonConverter(typeof(ModResultChunkSerializer))]
	internal class ModResultChunk
	{
        /// <summary>
        /// Positions of the fields within each hierarchy node array. The converter reads the nodes
        /// by these indices, and its casts need the is-leaf, node index and parent index slots to
        /// hold boxed ints, and the formatted value and key slots to hold strings or null.
        /// </summary>
        internal const int HierarchyNodeIndexIsLeaf = 0;
        internal const int HierarchyNodeIndexNodeIndex = 1;
        internal const int HierarchyNodeIndexValue = 2;
        internal const int HierarchyNodeIndexFormattedValue = 3;
        internal const int HierarchyNodeIndexKey = 4;
        internal const int HierarchyNodeIndexParentNodeIndex = 5;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModResultChunk"/> class.
        /// </summary>
        public ModResultChunk()
		{
			// Both collections start empty rather than null, so the converter can test Count
			// without null checks. ColumnTypes starts null and must be set before any rows are
			// written.
			this.Rows = new List<object[]>();
            this.HierarchyNodes = new Dictionary<string, List<object[]>>();
		}

		/// <summary>
		/// Gets or sets the types of the table's columns.
		/// </summary>
		public IReadOnlyList<Type> ColumnTypes { get; set; }

        /// <summary>
        /// Gets the hierarchies to be included in the chunk.
        /// </summary>
        public Dictionary<string, List<object[]>> HierarchyNodes { get; set; }

        /// <summary>
        /// Gets the rows to be included in the chunk.
        /// </summary>
        public List<object[]> Rows { get; set; }

		private class ModResultChunkSerializer : JsonConverter<ModResultChunk>
		{
			public override ModResultChunk ReadJson(JsonReader reader, Type objectType, ModResultChunk existingValue,
				bool hasExistingValue, JsonSerializer serializer)
			{
				throw new NotImplementedException("This is a one way converter.");
			}

			public override void WriteJson(JsonWriter writer, ModResultChunk chunk, JsonSerializer serializer)
			{
				writer.WriteStartObject();
                // ColumnTypes is read only when there is at least one row, so a chunk without rows
                // may leave it unset.
                if (chunk.Rows.Count > 0)
                {
					var colTypes = chunk.ColumnTypes;
					writer.WritePropertyName("rows");
                    writer.WriteStartArray();
                    foreach (var row in chunk.Rows)
                    {
                        writer.WriteStartArray();
                        for (var i = 0; i < row.Length; i++)
						{
                            var value = row[i];
                            // Column types are matched to cells by position, so a row with more
                            // cells than ColumnTypes has entries throws here.
                            var type = colTypes[i];

                            // Null cells are written as JSON null before any type check. For
                            // string, int, double and bool columns the value is converted to the
                            // column type, so a long 5 in an int column is written as 5 through
                            // Convert.ToInt32. Values of other types go to the writer unchanged.
                            if (value == null)
                            {
                                writer.WriteNull();
                            }
                            else if (type == typeof(string))
                            {
                                writer.WriteValue(value.ToString());
                            }
                            else if (type == typeof(int))
                            {
                                writer.WriteValue(Convert.ToInt32(value));
                            }
                            else if (type == typeof(double))
                            {
                                writer.WriteValue(Convert.ToDouble(value));
                            }
                            else if (type == typeof(bool))
                            {
                                writer.WriteValue(Convert.ToBoolean(value));
                            }
                            else
                            {
                                writer.WriteValue(value);
                            }
                        }

                        writer.WriteEndArray();
                    }

                    writer.WriteEndArray();
                }

				if (chunk.HierarchyNodes.Count > 0)
				{
					writer.WritePropertyName("hierarchies");
					writer.WriteStartArray();
					foreach (var kvp in chunk.HierarchyNodes)
					{
						writer.WriteStartObject();
						
						writer.WritePropertyName("name");
						writer.WriteValue(kvp.Key);

                        writer.WritePropertyName("nodes");
                        writer.WriteStartArray();
                        foreach (var row in kvp.Value)
                        {
                            writer.WriteStartArray();
                            // Each node becomes a six-element array in the index order above. The
                            // value slot is written untyped, while the other slots are cast, and a
                            // cast throws if its slot holds another type.
                            writer.WriteValue((int)row[ModResultChunk.HierarchyNodeIndexIsLeaf]);
                            writer.WriteValue((int)row[ModResultChunk.HierarchyNodeIndexNodeIndex]);
                            writer.WriteValue(row[ModResultChunk.HierarchyNodeIndexValue]);
                            writer.WriteValue((string)row[ModResultChunk.HierarchyNodeIndexFormattedValue]);
                            writer.WriteValue((string)row[ModResultChunk.HierarchyNodeIndexKey]);
                            writer.WriteValue((int)row[ModResultChunk.HierarchyNodeIndexParentNodeIndex]);
                            writer.WriteEndArray();
                        }

                        writer.WriteEndArray();
                        writer.WriteEndObject();
					}

                    writer.WriteEndArray();
                }

                writer.WriteEndObject();
			}
		}
	}
}
