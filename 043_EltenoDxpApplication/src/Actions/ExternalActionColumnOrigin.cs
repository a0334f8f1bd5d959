/*
 * Records where an external action's data columns come from, split into per-input origins and
 * origins keyed by document property. Both are round-tripped through ISerializable under the same
 * two key names in GetObjectData and the deserialization constructor. GetColumnOrigins flattens
 * them into one sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal class ExternalActionColumnOrigin : ISerializable
	{
		private readonly ImmutableList<ExternalActionInputColumnOrigin> inputsColumnOrigin;
		private readonly Dictionary<string, ColumnOrigin> documentPropertyColumnOrigins;

		public ExternalActionColumnOrigin(ImmutableList<ExternalActionInputColumnOrigin> inputsColumnOrigin, Dictionary<string, ColumnOrigin> documentPropertyColumnOrigins)
		{
			this.inputsColumnOrigin = inputsColumnOrigin;
			this.documentPropertyColumnOrigins = documentPropertyColumnOrigins;
		}

		/// <summary>
		/// The key strings here must stay identical to those written in GetObjectData for a saved
		/// instance to load.
		/// </summary>
		public ExternalActionColumnOrigin(SerializationInfo info, StreamingContext context)
		{
			inputsColumnOrigin = info.GetValue<ImmutableList<ExternalActionInputColumnOrigin>>("InputsColumnOrigin");
			documentPropertyColumnOrigins = info.GetValue<Dictionary<string, ColumnOrigin>>("DocumentPropertyColumnOrigins");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("InputsColumnOrigin", inputsColumnOrigin);
			info.AddValue("DocumentPropertyColumnOrigins", documentPropertyColumnOrigins);
		}

		public ImmutableList<ExternalActionInputColumnOrigin> InputsColumnOrigin
		{
			get { return inputsColumnOrigin; }
		}

		public Dictionary<string, ColumnOrigin> DocumentPropertyColumnOrigins
		{
			get { return documentPropertyColumnOrigins; }
		}

		/// <summary>
		/// Builds a new list on each call: the input origins come first, in list order, then the
		/// dictionary values in the dictionary's enumeration order. For example, two inputs and one
		/// document property give three entries.
		/// </summary>
		public IEnumerable<ColumnOrigin> GetColumnOrigins()
		{
			var columnOrigins = new List<ColumnOrigin>();
			columnOrigins.AddRange(inputsColumnOrigin.Select(i => i.ColumnOrigin));
			columnOrigins.AddRange(documentPropertyColumnOrigins.Values);
			return columnOrigins;
		}
	}
}
