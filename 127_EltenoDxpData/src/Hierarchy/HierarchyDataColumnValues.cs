/*
 * Keeps column values for a hierarchy column and can be persisted and serialized. It derives from
 * DataColumnValues but refuses every distinct-key, range and row-validity query by throwing
 * InvalidOperationException. It answers only whether the values are external and which cube entity
 * type is stored in its properties.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Hierarchy
{
	[PersistenceVersion(36, 0)]
	[PersistenceCompatibilityTypeAdded(36, 0)]
	[Serializable]
	internal sealed class HierarchyDataColumnValues : DataColumnValues
	{
		public abstract class PropertyNames : DataColumnValues.PropertyNames
		{
			#region Constructors

			protected PropertyNames()
			{
			}

			#endregion
		}

		#region Constructors

		public HierarchyDataColumnValues()
		{
		}

		/// <summary>
		/// Deserialization constructor. All state is restored by the base class from info and
		/// context.
		/// </summary>
		private HierarchyDataColumnValues(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region Implementation of IDataColumnValues
		/// <summary>
		/// Every member in this region throws InvalidOperationException except IsExternal. Callers
		/// must not ask hierarchy values for keys, min/max, ranges or valid rows.
		/// </summary>
		public override DistinctKeys DistinctKeysSnapshot => throw new InvalidOperationException();

		public override DistinctKeys DistinctKeys2 => throw new InvalidOperationException();

		public override bool HasInvalidRows => throw new InvalidOperationException();

		public override bool HasValidRows => throw new InvalidOperationException();

		public override bool IsDistinctKeysMaterialized => throw new InvalidOperationException();

		/// <summary>
		/// Reports in-memory values instead of throwing, so callers that only check IsExternal
		/// still get an answer.
		/// </summary>
		public override bool IsExternal => false;

		public override Elteno.Dxp.Data.Collections.MinAndMax MinAndMax2 => throw new InvalidOperationException();

		public override bool SupportsDistinctValues => throw new InvalidOperationException();

		public override bool UseSortOrderDefinedByExternalSystem => throw new InvalidOperationException();

		protected override bool SupportsMinMaxMethod => throw new InvalidOperationException();

		public override object GetValueForKey(object key)
		{
			throw new InvalidOperationException();
		}

		public override string GetFormattedValueForKey(object key)
		{
			throw new InvalidOperationException();
		}

		public override CxxDataColumn GetKeysColumn(out bool isDistinctAndSorted)
		{
			throw new InvalidOperationException();
		}

		public override Range FindNumericRange()
		{
			throw new InvalidOperationException();
		}
		#endregion


		protected override string GetCubeEntityType()
		{
			// A missing EltenoCubeEntityType property yields null rather than an exception.
			if (!TryGetProperty("EltenoCubeEntityType", out string entityType))
			{
				return null;
			}
			return entityType;
		}

	}
}
