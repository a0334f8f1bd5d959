/*
 * Keeps a lazily filled hierarchy as immutable trees in which a child forest can be missing,
 * failed or waiting on a retry, and replaces parts of it by copying only the nodes along an index
 * path. PartialHierarchyNodeId names a node by that same index path. PropagateOrInvalidateCursor
 * wraps a typed value cursor and either copies its current value or sets it to null on demand; a
 * factory picks its generic type from the cursor's DataType. The second namespace picks a default
 * ChangeDataTypeConversion from a column's original type and a target type; each conversion
 * persists its result type and can check a settings bundle against its identifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Methods.BinningMethods;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Cursors
{
	/// <summary>
	/// Immutable forest; a null trees array means the sub-hierarchy is missing, and error and
	/// isRetrying then say whether loading it failed and whether a retry is under way. Updates
	/// return new forests and never change this one.
	/// </summary>
	internal class PartialHierarchyForest
	{
		private readonly ViewHandleError error;

		private readonly bool isRetrying;

		private readonly PartialHierarchyNode[] trees;

		/// <summary>
		/// Only valid once the sub-hierarchy is present; a missing forest throws rather than
		/// reporting zero, so callers must check IsSubHierarchyMissing first.
		/// </summary>
		public int Count
		{
			get
			{
				if (IsSubHierarchyMissing())
				{
					throw new InvalidOperationException("Attempt to get the count on a partial sub hierarchy");
				}
				return trees.Length;
			}
		}

		public PartialHierarchyNode this[int index]
		{
			get
			{
				if (IsSubHierarchyMissing())
				{
					throw new InvalidOperationException("Attempt to index in a partial sub hierarchy");
				}
				return trees[index];
			}
		}

		private PartialHierarchyForest(PartialHierarchyNode[] trees, ViewHandleError error, bool isRetrying)
		{
			this.trees = trees;
			this.error = error;
			this.isRetrying = isRetrying;
		}

		/// <summary>
		/// The other factories below cover the states without trees: CreateMissing has no error,
		/// CreateError keeps an error that is not being retried, and CreateRetrying keeps an error
		/// that is being retried.
		/// </summary>
		public static PartialHierarchyForest Create(PartialHierarchyNode[] partialHierarchyTrees)
		{
			return new PartialHierarchyForest(partialHierarchyTrees, null, isRetrying: false);
		}

		/// <summary>
		/// An empty array is a loaded level with no nodes, which differs from CreateMissing, where
		/// trees is null.
		/// </summary>
		public static PartialHierarchyForest CreateEmpty()
		{
			return new PartialHierarchyForest(Array.Empty<PartialHierarchyNode>(), null, isRetrying: false);
		}

		public static PartialHierarchyForest CreateMissing()
		{
			return new PartialHierarchyForest(null, null, isRetrying: false);
		}

		public static PartialHierarchyForest CreateError(ViewHandleError error)
		{
			return new PartialHierarchyForest(null, error, isRetrying: false);
		}

		public static PartialHierarchyForest CreateRetrying(ViewHandleError error)
		{
			return new PartialHierarchyForest(null, error, isRetrying: true);
		}

		/// <summary>
		/// Builds one loaded level from node infos; every child starts out missing and is filled
		/// later through TryInsert.
		/// </summary>
		public static PartialHierarchyForest CreateNodes(List<HierarchyNodeInfo> nodes)
		{
			int count = nodes.Count;
			PartialHierarchyNode[] array = new PartialHierarchyNode[count];
			for (int i = 0; i < count; i++)
			{
				array[i] = new PartialHierarchyNode(nodes[i], CreateMissing());
			}
			return new PartialHierarchyForest(array, null, isRetrying: false);
		}

		/// <summary>
		/// Walks indexPath from the given level and appends one DistinctDataValue per step, built
		/// from each node's KeyOf. For indexPath [1, 0] it adds the key of tree 1 and then the key
		/// of tree 0 inside that tree's children. Every forest along the path must be present,
		/// because trees is indexed without a check.
		/// </summary>
		public void BuildPath(int[] indexPath, int level, List<DistinctDataValue> path)
		{
			if (level != indexPath.Length)
			{
				PartialHierarchyNode partialHierarchyNode = trees[indexPath[level]];
				path.Add(new DistinctDataValue(partialHierarchyNode.KeyOf));
				partialHierarchyNode.ChildForest.BuildPath(indexPath, level + 1, path);
			}
		}

		/// <summary>
		/// Puts forest in place of the missing forest at the end of indexPath. The forest passes
		/// level + 1 to the chosen node, and the node passes that level on to its child forest
		/// unchanged. Only the nodes on the path are rebuilt; sibling nodes are shared with the old
		/// forest. For indexPath [2, 0], tree 2's child forest has its tree 0 replaced, and the old
		/// root is left unchanged.
		/// </summary>
		public bool TryInsert(int[] indexPath, int level, PartialHierarchyForest forest, out PartialHierarchyForest updatedForest)
		{
			if (level == indexPath.Length)
			{
				// Insertion fails, and nothing is replaced, if the target level is already loaded.
				if (trees != null)
				{
					updatedForest = null;
					return false;
				}
				updatedForest = forest;
				return true;
			}
			// Copy-on-write: a new array is built so that the current instance stays immutable for
			// anyone still holding it.
			PartialHierarchyNode[] array = new PartialHierarchyNode[trees.Length];
			for (int i = 0; i < trees.Length; i++)
			{
				if (i == indexPath[level])
				{
					if (!trees[i].TryInsert(indexPath, level + 1, forest, out array[i]))
					{
						updatedForest = null;
						return false;
					}
				}
				else
				{
					array[i] = trees[i];
				}
			}
			updatedForest = Create(array);
			return true;
		}

		/// <summary>
		/// Returns true when trees is null and reports the stored error and retry flag with it;
		/// both are null and false for a plain missing forest.
		/// </summary>
		public bool IsSubHierarchyMissing(out ViewHandleError error, out bool isRetrying)
		{
			error = this.error;
			isRetrying = this.isRetrying;
			return trees == null;
		}

		public bool IsSubHierarchyMissing()
		{
			return trees == null;
		}

		/// <summary>
		/// Collects the raw KeyOf objects down to the end of indexPath and returns true only when
		/// the last forest is missing and should be requested. That is the case when it has no
		/// error or its error is already marked as retrying, so a failed load that is not retrying
		/// is not asked for again.
		/// </summary>
		public bool TryBuildPathToMissingSubHierarchy(int[] indexPath, int level, List<object> path)
		{
			if (level == indexPath.Length)
			{
				if (trees == null)
				{
					if (error != null)
					{
						return isRetrying;
					}
					return true;
				}
				return false;
			}
			// A missing forest in the middle of the path means its children are not known yet, so
			// there is nothing further to walk.
			if (trees == null)
			{
				return false;
			}
			PartialHierarchyNode partialHierarchyNode = trees[indexPath[level]];
			path.Add(partialHierarchyNode.KeyOf);
			return partialHierarchyNode.ChildForest.TryBuildPathToMissingSubHierarchy(indexPath, level + 1, path);
		}

		/// <summary>
		/// Changes the missing, failed forest at the end of indexPath into its retrying state and
		/// copies the nodes along the path as TryInsert does. It returns false when the target is
		/// loaded, has no error, is already retrying, or when the path runs through a missing level
		/// or an index out of range.
		/// </summary>
		public bool TryMarkErrorAsRetrying(int[] indexPath, int level, out PartialHierarchyForest updatedForest)
		{
			if (level == indexPath.Length)
			{
				if (trees == null && error != null && !isRetrying)
				{
					updatedForest = CreateRetrying(error);
					return true;
				}
				updatedForest = null;
				return false;
			}
			if (trees == null)
			{
				updatedForest = null;
				return false;
			}
			int treeIndex = indexPath[level];
			if (0 > treeIndex || treeIndex >= trees.Length)
			{
				updatedForest = null;
				return false;
			}
			// The level is passed unchanged here; the node adds one before it calls its child
			// forest, which is the reverse of the split TryInsert uses.
			if (trees[treeIndex].TryMarkErrorAsRetrying(indexPath, level, out var updatedNode))
			{
				PartialHierarchyNode[] array = new PartialHierarchyNode[trees.Length];
				for (int i = 0; i < trees.Length; i++)
				{
					if (i == treeIndex)
					{
						array[i] = updatedNode;
					}
					else
					{
						array[i] = trees[i];
					}
				}
				updatedForest = Create(array);
				return true;
			}
			updatedForest = null;
			return false;
		}
	}
	/// <summary>
	/// Holds a display value, the key used for path building, and the child forest. The child
	/// forest can be replaced only by building a new node through TryInsert or
	/// TryMarkErrorAsRetrying.
	/// </summary>
	internal class PartialHierarchyNode
	{
		private readonly object value;

		private readonly object keyOf;

		private readonly PartialHierarchyForest childForest;

		public object Value => value;

		public PartialHierarchyForest ChildForest => childForest;

		public object KeyOf => keyOf;

		public PartialHierarchyNode(object value, object keyOf, PartialHierarchyForest childForest)
		{
			this.value = value;
			this.keyOf = keyOf;
			this.childForest = childForest;
		}

		public PartialHierarchyNode(HierarchyNodeInfo node, PartialHierarchyForest childForest)
		{
			value = node.Value;
			keyOf = node.KeyOf;
			this.childForest = childForest;
		}

		public bool TryInsert(int[] indexPath, int level, PartialHierarchyForest forest, out PartialHierarchyNode updatedNode)
		{
			if (!childForest.TryInsert(indexPath, level, forest, out var updatedForest))
			{
				updatedNode = null;
				return false;
			}
			// Keeps the value and key and swaps in only the updated child forest.
			updatedNode = new PartialHierarchyNode(value, keyOf, updatedForest);
			return true;
		}

		public bool TryMarkErrorAsRetrying(int[] indexPath, int level, out PartialHierarchyNode updatedNode)
		{
			if (childForest.TryMarkErrorAsRetrying(indexPath, level + 1, out var updatedForest))
			{
				updatedNode = new PartialHierarchyNode(value, keyOf, updatedForest);
				return true;
			}
			updatedNode = null;
			return false;
		}
	}
	/// <summary>
	/// Base for node cursors that read from a PartialHierarchyCursor. Init must be called before
	/// any read, because the field starts as null and ValidateHierarchyCursorIsValid dereferences
	/// it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class PartialHierarchyNodeCursorBase : IHierarchyNodeCursorBase
	{
		private PartialHierarchyCursor partialHierarchyCursor;

		public abstract object CurrentValueAsObject { get; }

		/// <summary>
		/// Never returns false: an invalid hierarchy cursor throws instead, so every position that
		/// can be read has a valid value.
		/// </summary>
		public bool IsCurrentValueValid
		{
			get
			{
				ValidateHierarchyCursorIsValid();
				return true;
			}
		}

		protected PartialHierarchyCursor PartialHierarchyCursor => partialHierarchyCursor;

		protected PartialHierarchyNodeCursorBase()
		{
			partialHierarchyCursor = null;
		}

		public void Init(PartialHierarchyCursor partialHierarchyCursor)
		{
			this.partialHierarchyCursor = partialHierarchyCursor;
		}

		protected void ValidateHierarchyCursorIsValid()
		{
			if (!partialHierarchyCursor.IsValid())
			{
				throw new InvalidOperationException("Attempt to read from an invalid hierarchy cursor.");
			}
		}
	}
	/// <summary>
	/// Identifies a node by its index path from the root. Two ids are equal when their paths match
	/// element by element, which allows them to be used as dictionary keys.
	/// </summary>
	internal sealed class PartialHierarchyNodeId : HierarchyNodeId
	{
		private readonly int[] indexPath;

		public int[] IndexPath => indexPath;

		public PartialHierarchyNodeId(int[] indexPath)
		{
			this.indexPath = indexPath;
		}

		public override JsonBundle CreateJsonBundle()
		{
			return new JsonBundle
			{
				["IndexPath"] = indexPath
			};
		}

		public override bool Equals(object obj)
		{
			if (!(obj is PartialHierarchyNodeId partialHierarchyNodeId))
			{
				return false;
			}
			// Paths of different depth are never equal, even if one is a prefix of the other.
			if (indexPath.Length != partialHierarchyNodeId.indexPath.Length)
			{
				return false;
			}
			for (int i = 0; i < indexPath.Length; i++)
			{
				if (indexPath[i] != partialHierarchyNodeId.indexPath[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Folds the path with the multiplier 397; for [1, 2] the hash is (0 * 397 + 1) * 397 + 2 =
		/// 399. Equal paths always give equal hashes, which is consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 0;
			for (int i = 0; i < indexPath.Length; i++)
			{
				hash = hash * 397 + indexPath[i];
			}
			return hash;
		}
	}
	/// <summary>
	/// Holds its own DataValue and does not read through to the input, so a consumer sees the value
	/// as of the last PropagateValue or SetToInvalid call.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PropagateOrInvalidateCursor<T> : DataValueCursor<T>, IPropagateOrInvalidate
	{
		private readonly DataValue<T> currentValue;

		private readonly DataType dataType;

		private readonly DataValueCursor<T> inputCursor;

		public override T CurrentValue => currentValue.ValidValue;

		public override bool IsCurrentValueValid => currentValue.HasValidValue;

		public DataValue<T> MutableDataValue => currentValue;

		public override DataValue CurrentDataValue => currentValue;

		internal override DataType DataType => dataType;

		[DoNotUseOutsideAssembly]
		internal PropagateOrInvalidateCursor(DataValueCursor inputCursor)
		{
			// Starts as a fresh DataValue, so the value read before the first PropagateValue or
			// SetToInvalid call is whatever DataValue.Create gives.
			currentValue = DataValue.Create<T>();
			dataType = inputCursor.DataType;
			// The cast goes through object because DataValueCursor is the non-generic base; it
			// throws InvalidCastException if T does not match the input's real element type, which
			// is why construction goes through the factory.
			this.inputCursor = (DataValueCursor<T>)(object)inputCursor;
		}

		public void PropagateValue()
		{
			currentValue.AssignFrom(inputCursor.CurrentDataValue);
		}

		public void SetToInvalid()
		{
			currentValue.SetNullValue();
		}
	}
	[DoNotUseOutsideAssembly]
	internal static class PropagateOrInvalidateCursorFactory
	{
		public static DataValueCursor CreateCursor(DataValueCursor cursor, out IPropagateOrInvalidate propagateOrInvalidate)
		{
			DataValueCursor dataValueCursor = null;
			// Maps the cursor's DataType to the CLR element type. Order matters: the IsTime test
			// comes before the TimeSpan test, so any type for which IsTime holds becomes DateTime.
			if (cursor.DataType == DataType.Real)
			{
				dataValueCursor = new PropagateOrInvalidateCursor<double>(cursor);
			}
			else if (cursor.DataType.IsTime)
			{
				dataValueCursor = new PropagateOrInvalidateCursor<DateTime>(cursor);
			}
			else if (cursor.DataType == DataType.Integer)
			{
				dataValueCursor = new PropagateOrInvalidateCursor<int>(cursor);
			}
			else if (cursor.DataType == DataType.String)
			{
				dataValueCursor = new PropagateOrInvalidateCursor<string>(cursor);
			}
			else if (cursor.DataType == DataType.Currency)
			{
				dataValueCursor = new PropagateOrInvalidateCursor<decimal>(cursor);
			}
			else if (cursor.DataType == DataType.Binary)
			{
				dataValueCursor = new PropagateOrInvalidateCursor<BinaryLargeObject>(cursor);
			}
			else if (cursor.DataType == DataType.Boolean)
			{
				dataValueCursor = new PropagateOrInvalidateCursor<bool>(cursor);
			}
			else if (cursor.DataType == DataType.LongInteger)
			{
				dataValueCursor = new PropagateOrInvalidateCursor<long>(cursor);
			}
			else if (cursor.DataType == DataType.TimeSpan)
			{
				dataValueCursor = new PropagateOrInvalidateCursor<TimeSpan>(cursor);
			}
			else
			{
				// SingleReal is the last type accepted; any type not matched above throws instead
				// of returning null.
				if (!(cursor.DataType == DataType.SingleReal))
				{
					throw ExceptionHelper.InvalidOperation("Unexpected data type.");
				}
				dataValueCursor = new PropagateOrInvalidateCursor<float>(cursor);
			}
			// The same instance is returned both as a cursor and as the control interface, so
			// callers drive the values they read.
			propagateOrInvalidate = (IPropagateOrInvalidate)dataValueCursor;
			return dataValueCursor;
		}
	}
	/// <summary>
	/// Enumerates the integers from min to max with both ends included: (3, 5) yields 3, 4, 5, and
	/// min greater than max yields nothing. Values are produced lazily, and each enumerator starts
	/// again from min.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RangeEnumerable : IEnumerable<int>, IEnumerable
	{
		private readonly int min;

		private readonly int max;

		public RangeEnumerable(int min, int max)
		{
			this.min = min;
			this.max = max;
		}

		public IEnumerator<int> GetEnumerator()
		{
			int i = min;
			while (i <= max)
			{
				yield return i;
				i++;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
	/// <summary>
	/// Returns the value cursor for a hierarchy level by indexing the array given at construction;
	/// level must be within that array's bounds.
	/// </summary>
	internal class UntypedCxxHierarchyNodeCursor : CxxHierarchyNodeCursorBase
	{
		private readonly IDataRowCompatibleCursor[] valueCursors;

		public UntypedCxxHierarchyNodeCursor(IDataRowCompatibleCursor[] valueCursors)
		{
			this.valueCursors = valueCursors;
		}

		protected override IDataRowCompatibleCursor GetCursor(int level)
		{
			return valueCursors[level];
		}
	}
}
namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// Conversion whose result is null of the target type for every row, whatever the input. The
	/// factory falls back to it when no real conversion exists between the two types.
	/// </summary>
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	[Serializable]
	internal sealed class AlwaysNullTypeConversion : ChangeDataTypeConversion
	{
		public override string ConversionIdentifier => "AlwaysNull";

		public AlwaysNullTypeConversion(DataType resultType)
			: base(resultType)
		{
		}

		private AlwaysNullTypeConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The input type is ignored; only the result type's name goes into the cast expression.
		/// </summary>
		public override string GetExpression(DataType inputType)
		{
			return "cast (null as " + base.ResultType.Name + ")";
		}

		public override JsonBundle GetUiData(DataColumn column)
		{
			return null;
		}

		/// <summary>
		/// Marks the conversion as having no user settings, on top of the identifier and result
		/// type from the base bundle.
		/// </summary>
		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = base.GetSettings(column);
			settings["hasSettings"] = false;
			return settings;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Settings are ignored; a new instance with the same result type is returned, so applying
		/// settings can never change this conversion.
		/// </summary>
		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			return new AlwaysNullTypeConversion(base.ResultType);
		}

		/// <summary>
		/// Records in the history that every value became the empty-string display text.
		/// </summary>
		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
			builder.AddDetail(Resources.DataTableHistory_AllValuesConvertedTo, Resources.Formatter_EmptyString);
		}
	}
	/// <summary>
	/// Base for conversions that change a column's data type. It keeps the target type, persists it
	/// under the "DataType" key, and builds the shared history header and settings bundle that
	/// subclasses extend.
	/// </summary>
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	[Serializable]
	internal abstract class ChangeDataTypeConversion : ConversionExpression
	{
		private readonly DataType returnType;

		public abstract string ConversionIdentifier { get; }

		protected ChangeDataTypeConversion(DataType returnType)
		{
			this.returnType = returnType;
		}

		/// <summary>
		/// Reads back the "DataType" value that GetObjectData writes; both places must use the same
		/// key, or deserialization fails.
		/// </summary>
		protected ChangeDataTypeConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			returnType = info.GetValue<DataType>("DataType");
		}

		public override ConversionExpressionType ExpressionType => ConversionExpressionType.ChangeDataType;

		public DataType ResultType => returnType;

		/// <summary>
		/// Sealed so that every type change starts its history with "change data type to" and the
		/// result type name; subclasses only add details below that header.
		/// </summary>
		public sealed override DataHistoryBuilder GenerateDataHistory()
		{
			DataHistoryBuilder result = DataHistoryBuilder.Create(Resources.DataTableHistory_ChangeDataTypeTo, ResultType.Name);
			AddHistoryDetails(result);
			return result;
		}

		protected abstract void AddHistoryDetails(DataHistoryBuilder builder);

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("DataType", returnType);
		}

		public override JsonBundle GetSettings(DataColumn column)
		{
			return new JsonBundle
			{
				["conversion"] = ConversionIdentifier,
				["resultType"] = ResultType.Name
			};
		}

		/// <summary>
		/// Accepts a bundle only if it carries both this conversion's identifier and the same
		/// result type name, so settings from another kind of conversion or target type are
		/// rejected with the same internal-error reason.
		/// </summary>
		public override bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason)
		{
			if (!settings.TryGet("conversion", out string conversion) || conversion != ConversionIdentifier)
			{
				localizedInvalidReason = Resources.ChangeDataTypeConversion_ValidateSettings_InternalError;
				return false;
			}
			if (!settings.TryGet("resultType", out string resultTypeName) || resultTypeName != ResultType.Name)
			{
				localizedInvalidReason = Resources.ChangeDataTypeConversion_ValidateSettings_InternalError;
				return false;
			}
			localizedInvalidReason = null;
			return true;
		}
	}
	/// <summary>
	/// Chooses a default conversion for a column. The visitor dispatches on the target type, each
	/// Visit method then tests the column's original type, and any pair that is not handled falls
	/// back to AlwaysNullTypeConversion.
	/// </summary>
	internal static class ChangeDataTypeConversionFactory
	{
		private sealed class GenerateDefaultVisitor : IDataTypeVisitor<ChangeDataTypeConversion>
		{
			private readonly DataColumn column;

			private readonly DataType originalDataType;

			private readonly DataType resultType;

			public GenerateDefaultVisitor(DataColumn column, DataType resultType)
			{
				this.column = column;
				this.resultType = resultType;
				// The source type is the column's original type, not its current one, so defaults
				// are always built from the raw data.
				originalDataType = column.OriginalDataType;
			}

			public ChangeDataTypeConversion VisitUndefined()
			{
				return new AlwaysNullTypeConversion(resultType);
			}

			/// <summary>
			/// Integer target: LongInteger is cast directly, Boolean maps to 1 and 0, time-like
			/// types are turned into numbers, and fractional numeric types are rounded away from
			/// zero instead of cast.
			/// </summary>
			public ChangeDataTypeConversion VisitInteger()
			{
				if (originalDataType == DataType.String)
				{
					return GenerateStringToNumericConversion();
				}
				if (originalDataType == DataType.LongInteger)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.Boolean)
				{
					return new FromBooleanConversion(resultType, 1, 0);
				}
				if (originalDataType == DataType.TimeSpan)
				{
					return GenerateTimeSpanToNumeric();
				}
				if (originalDataType.IsTime)
				{
					return GenerateTimeToNumeric();
				}
				if (originalDataType == DataType.Real || originalDataType == DataType.Currency || originalDataType == DataType.SingleReal)
				{
					return new NumericRoundConversion(resultType, NumericRoundingMode.RoundAwayFromZero);
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			/// <summary>
			/// Real target: every other numeric type is cast directly, since no rounding is needed
			/// to reach a double.
			/// </summary>
			public ChangeDataTypeConversion VisitReal()
			{
				if (originalDataType == DataType.String)
				{
					return GenerateStringToNumericConversion();
				}
				if (originalDataType == DataType.Integer || originalDataType == DataType.Currency || originalDataType == DataType.LongInteger || originalDataType == DataType.SingleReal)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.Boolean)
				{
					return new FromBooleanConversion(resultType, 1.0, 0.0);
				}
				if (originalDataType == DataType.TimeSpan)
				{
					return GenerateTimeSpanToNumeric();
				}
				if (originalDataType.IsTime)
				{
					return GenerateTimeToNumeric();
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			public ChangeDataTypeConversion VisitCurrency()
			{
				if (originalDataType == DataType.String)
				{
					return GenerateStringToNumericConversion();
				}
				if (originalDataType == DataType.Integer || originalDataType == DataType.Real || originalDataType == DataType.LongInteger || originalDataType == DataType.SingleReal)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.Boolean)
				{
					// Decimal constants with scale 1: 10 × 10^-1 for true, that is 1.0, and 0 ×
					// 10^-1 for false, that is 0.0.
					return new FromBooleanConversion(resultType, new decimal(10, 0, 0, isNegative: false, 1), new decimal(0, 0, 0, isNegative: false, 1));
				}
				if (originalDataType == DataType.TimeSpan)
				{
					return GenerateTimeSpanToNumeric();
				}
				if (originalDataType.IsTime)
				{
					return GenerateTimeToNumeric();
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			public ChangeDataTypeConversion VisitLongInteger()
			{
				if (originalDataType == DataType.String)
				{
					return GenerateStringToNumericConversion();
				}
				if (originalDataType == DataType.Integer)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.Boolean)
				{
					return new FromBooleanConversion(resultType, 1L, 0L);
				}
				if (originalDataType == DataType.TimeSpan)
				{
					return GenerateTimeSpanToNumeric();
				}
				if (originalDataType.IsTime)
				{
					return GenerateTimeToNumeric();
				}
				if (originalDataType == DataType.SingleReal || originalDataType == DataType.Currency || originalDataType == DataType.Real)
				{
					return new NumericRoundConversion(resultType, NumericRoundingMode.RoundAwayFromZero);
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			public ChangeDataTypeConversion VisitSingleReal()
			{
				if (originalDataType == DataType.String)
				{
					return GenerateStringToNumericConversion();
				}
				if (originalDataType == DataType.Real || originalDataType == DataType.Currency || originalDataType == DataType.Integer || originalDataType == DataType.LongInteger)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.Boolean)
				{
					return new FromBooleanConversion(resultType, 1f, 0f);
				}
				if (originalDataType == DataType.TimeSpan)
				{
					return GenerateTimeSpanToNumeric();
				}
				if (originalDataType.IsTime)
				{
					return GenerateTimeToNumeric();
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			/// <summary>
			/// String target: Binary is Base64-encoded, Boolean uses the localized display names
			/// for true and false, and every other type is formatted as text.
			/// </summary>
			public ChangeDataTypeConversion VisitString()
			{
				if (originalDataType == DataType.Binary)
				{
					return new SimpleMethodTypeConversion(resultType, "Base64Encode");
				}
				if (originalDataType == DataType.Boolean)
				{
					return new FromBooleanConversion(resultType, Resources.Boolean_True_Display_Name, Resources.Boolean_False_Display_Name);
				}
				// Formatter choice: the column's formatter if it fits the original type, otherwise
				// a NumberFormatter recast to that type, and otherwise the column's original
				// formatter.
				IDataFormatter dataFormatter = null;
				IDataFormatter formatter = column.Properties.Formatter;
				if (originalDataType.ValidateFormatter(formatter))
				{
					dataFormatter = formatter;
				}
				else if (formatter is NumberFormatter numberFormatter)
				{
					dataFormatter = numberFormatter.CastFormatter(originalDataType);
				}
				return new FormatValueConversion(dataFormatter ?? column.OriginalFormatter, null);
			}

			public ChangeDataTypeConversion VisitDate()
			{
				if (originalDataType == DataType.String)
				{
					return GenerateStringToTime();
				}
				if (originalDataType == DataType.DateTime)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.TimeSpan)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.Boolean)
				{
					// DateTime.Now is evaluated once here, when the default is built, so every
					// true row gets that same moment and false becomes null.
					return new FromBooleanConversion(resultType, DateTime.Now, null);
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			public ChangeDataTypeConversion VisitDateTime()
			{
				if (originalDataType == DataType.String)
				{
					return GenerateStringToTime();
				}
				if (originalDataType == DataType.Boolean)
				{
					return new FromBooleanConversion(resultType, DateTime.Now, null);
				}
				if (originalDataType == DataType.Date)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.Time)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.TimeSpan)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			public ChangeDataTypeConversion VisitTime()
			{
				if (originalDataType == DataType.String)
				{
					return GenerateStringToTime();
				}
				if (originalDataType == DataType.DateTime)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.TimeSpan)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				if (originalDataType == DataType.Boolean)
				{
					return new FromBooleanConversion(resultType, DateTime.Now, null);
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			public ChangeDataTypeConversion VisitBinary()
			{
				if (originalDataType == DataType.String)
				{
					return new SimpleMethodTypeConversion(resultType, "Base64Decode");
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			/// <summary>
			/// Boolean target: any numeric type goes through NumericToBooleanConversion. Strings
			/// match "true" or "1" and "false" or "0" without regard to case.
			/// </summary>
			public ChangeDataTypeConversion VisitBoolean()
			{
				if (originalDataType.IsNumeric)
				{
					return new NumericToBooleanConversion(resultType);
				}
				if (originalDataType == DataType.String)
				{
					return new StringToBooleanConversion(new string[2] { "true", "1" }, new string[2] { "false", "0" }, ignoreCase: true);
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			public ChangeDataTypeConversion VisitTimeSpan()
			{
				if (originalDataType == DataType.String)
				{
					return GenerateStringToTimeSpan();
				}
				if (originalDataType == DataType.Boolean)
				{
					// True becomes one hour and false becomes zero.
					return new FromBooleanConversion(resultType, new TimeSpan(1, 0, 0), new TimeSpan(0L));
				}
				if (originalDataType.IsNumeric)
				{
					// Numbers are read as a count of days.
					return new NumericToTimeSpanConversion(TimeSpanHierarchyLevel.Days);
				}
				if (originalDataType.IsTime)
				{
					return new SimpleCastTypeConversion(resultType);
				}
				return new AlwaysNullTypeConversion(resultType);
			}

			/// <summary>
			/// Shared by every numeric target reached from String, so each one parses with the same
			/// options.
			/// </summary>
			private StringToNumericConversion GenerateStringToNumericConversion()
			{
				return new StringToNumericConversion(resultType, null, false, true, true, true, true);
			}

			private ChangeDataTypeConversion GenerateTimeSpanToNumeric()
			{
				return new TimeSpanToNumericConversion(resultType, TimeSpanConversionLevel.TotalMinutes);
			}

			/// <summary>
			/// Time values are broken down to the millisecond level; Date and DateTime values go to
			/// the year level.
			/// </summary>
			private ChangeDataTypeConversion GenerateTimeToNumeric()
			{
				return new TimeToNumericConversion(resultType, (originalDataType == DataType.Time) ? TimeHierarchyLevel.Millisecond : TimeHierarchyLevel.Year);
			}

			/// <summary>
			/// The only difference between targets is the pattern: "T" when the target is Time, "d"
			/// for Date and DateTime.
			/// </summary>
			private ChangeDataTypeConversion GenerateStringToTime()
			{
				if (resultType == DataType.Time)
				{
					return new StringToTimeConversion(resultType, null, "T", false);
				}
				return new StringToTimeConversion(resultType, null, "d", false);
			}

			private ChangeDataTypeConversion GenerateStringToTimeSpan()
			{
				return new StringToTimeConversion(resultType, null, "hh:mm:ss", false);
			}
		}

		/// <summary>
		/// Returns null when the target is Undefined or equal to the original type, meaning no
		/// conversion is needed; callers must handle that null.
		/// </summary>
		public static ChangeDataTypeConversion GenerateDefault(DataColumn column, DataType dataType)
		{
			if (dataType == DataType.Undefined)
			{
				return null;
			}
			if (dataType == column.OriginalDataType)
			{
				return null;
			}
			GenerateDefaultVisitor visitor = new GenerateDefaultVisitor(column, dataType);
			return dataType.Accept(visitor);
		}
	}
	/// <summary>
	/// Root of the persisted conversion types. The serialization constructor reads nothing and
	/// GetObjectData writes nothing, so subclasses call the base and then add their own fields in
	/// matching order.
	/// </summary>
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	[Serializable]
	internal abstract class ConversionExpression : ISerializable
	{
		public abstract ConversionExpressionType ExpressionType { get; }

		protected ConversionExpression()
		{
		}

		protected ConversionExpression(SerializationInfo info, StreamingContext context)
		{
		}

		public abstract string GetExpression(DataType inputType);

		public abstract DataHistoryBuilder GenerateDataHistory();

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// By default column properties pass through unchanged; overrides can adjust them to fit
		/// the converted values.
		/// </summary>
		public virtual ImmutableDataColumnProperties ModifyInitialColumnProperties(ImmutableDataColumnProperties properties)
		{
			return properties;
		}

		public abstract JsonBundle GetUiData(DataColumn column);

		public abstract JsonBundle GetSettings(DataColumn column);

		public abstract ConversionExpression AssignSettings(JsonBundle settings);

		public abstract bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason);
	}
}
