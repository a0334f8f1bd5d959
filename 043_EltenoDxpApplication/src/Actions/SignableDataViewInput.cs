/*
 * Describes one data-view input of an external action: an expression implementation, a
 * DataFunctionInputType, a list of column nodes and item limits (minimum, maximum, uniqueness).
 * Serialization follows the persistence version being read or written. The limits exist from 61,
 * and the input type and typed column list from 58. Older streams get defaults, and there the
 * column list is a JSON string converted to and from SignableDataViewInputColumn nodes.
 * VerifyConsistencyCore compares an instance with its signed counterpart: base fields first, then
 * columns, the expression implementation and the scalar fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(61, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceCompatibilityFieldAdded(58, 0, "DataFunctionInputType", typeof(DataFunctionInputType))]
	[PersistenceCompatibilityFieldAdded(58, 0, "SignableDataViewInputColumns", typeof(SignableImmutableList))]
	[PersistenceCompatibilityFieldAdded(61, 0, "MinItems", typeof(uint))]
	[PersistenceCompatibilityFieldAdded(61, 0, "MaxItems", typeof(uint))]
	[PersistenceCompatibilityFieldAdded(61, 0, "UniqueItems", typeof(bool))]
	internal sealed class SignableDataViewInput : SignableExternalActionInput
	{
		public SignableDataViewInput(string name, SignableDataFunctionInputExpressionImpl impl, bool required, string description, DataFunctionInputType dataFunctionInputType,
			ImmutableList<SignableNode> signableDataViewInputColumns, uint minItems, uint maxItems, bool uniqueItems) : base(name, required, description)
		{
			this.impl = impl;
			this.dataFunctionInputType = dataFunctionInputType;
			this.signableDataViewInputColumns = new SignableImmutableList(signableDataViewInputColumns);
			this.minItems = minItems;
			this.maxItems = maxItems;
			this.uniqueItems = uniqueItems;
		}

		public SignableDataViewInput(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			impl = info.GetValue<SignableDataFunctionInputExpressionImpl>("Impl");
			PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(SignableDataViewInput));
			if(persistedVersion.IsGreaterThanOrEqual(61, 0))
			{
				minItems = info.GetUInt32("MinItems");
				maxItems = info.GetUInt32("MaxItems");
				uniqueItems = info.GetBoolean("UniqueItems");
			}
			else
			{
				// Streams older than 61 carry no limits, so the widest range is used: at least 0
				// and at most uint.MaxValue items, with duplicates allowed.
				minItems = 0;
				maxItems = uint.MaxValue;
				uniqueItems = false;
			}
			if(persistedVersion.IsGreaterThanOrEqual(58, 0))
			{
				dataFunctionInputType = info.GetValue<DataFunctionInputType>("DataFunctionInputType");
				signableDataViewInputColumns = info.GetValue<SignableImmutableList>("SignableDataViewInputColumns");
			}
			else
			{
				// Before 58 the input type was not stored, so DataView is assumed.
				dataFunctionInputType = DataFunctionInputType.DataView;
				// Before 58 the columns were stored under the same key as a JSON string rather
				// than a SignableImmutableList; a missing key yields null.
				string serializeString = info.GetValueOrDefault<string>("SignableDataViewInputColumns", null);
				if(serializeString == null)
				{
					// Returning early works only because every other field, the limits read above
					// included, is already assigned here; placed after this return, the limits
					// would stay at 0 and false.
					signableDataViewInputColumns = null;
					return;
				}

				IEnumerable<JsonBundle> signableColumnBundles = JsonBundle.Deserialize(serializeString).GetBundles("SignableDataViewInputColumns");
				ImmutableListBuilder<SignableNode> builder = new ImmutableListBuilder<SignableNode>(Array.Empty<SignableNode>());
				if(signableColumnBundles != null)
				{
					foreach(JsonBundle columnBundle in signableColumnBundles)
					{
						// Columns built from JSON are always marked required, since the JSON form
						// carries only name and type.
						builder.Add(new SignableDataViewInputColumn(columnBundle));
					}
				}
				var signableNodes = builder.Build();
				signableDataViewInputColumns = new SignableImmutableList(signableNodes);
			}
		}

		protected override void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable, string fileFormatVersion)
		{
			base.VerifyConsistencyCore(context, signedSignable, fileFormatVersion);
			if(!(signedSignable is SignableDataViewInput input))
			{
				context.AddError(InconsistentReason.TypeDiffer, $"{GetType()} != {signedSignable.GetType()}");
				return;
			}
			bool allowsNullableVariables = (!fileFormatVersion.Equals(FileMetadata.FileFormatVersion120) && !fileFormatVersion.Equals(FileMetadata.FileFormatVersion121));
			// Columns are skipped only when the format is 120 or 121 and the signed copy has no
			// column list; in every other format a null on either side is still compared.
			if(input.signableDataViewInputColumns != null || allowsNullableVariables)
			{
				if(this.signableDataViewInputColumns == null)
				{
					AddErrorIfNotEqual(context, this.signableDataViewInputColumns, input.signableDataViewInputColumns, nameof(signableDataViewInputColumns));
				}
				else
				{
					this.signableDataViewInputColumns.VerifyConsistency(context, input.signableDataViewInputColumns, fileFormatVersion);
				}
			}
			using(context.NewFrame("impl", impl.GetType()))
			{
				impl.VerifyConsistency(context, input.impl, fileFormatVersion);
			}
			AddErrorIfNotEqual(context, this.dataFunctionInputType, input.dataFunctionInputType, nameof(dataFunctionInputType));
			AddErrorIfNotEqual(context, this.minItems, input.minItems, nameof(minItems));
			AddErrorIfNotEqual(context, this.maxItems, input.maxItems, nameof(maxItems));
			AddErrorIfNotEqual(context, this.uniqueItems, input.uniqueItems, nameof(uniqueItems));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Impl", impl);
			PersistenceVersionAttribute currentVersion = context.GetPersistingVersion();
			// Formats older than 61 drop the item limits, so such a file reads back with 0,
			// uint.MaxValue and false.
			if(currentVersion.IsGreaterThanOrEqual(61, 0))
			{
				info.AddValue("MinItems", minItems);
				info.AddValue("MaxItems", maxItems);
				info.AddValue("UniqueItems", uniqueItems);
			}			
			if(currentVersion.IsGreaterThanOrEqual(58, 0))
			{
				info.AddValue("DataFunctionInputType", dataFunctionInputType);
				info.AddValue("SignableDataViewInputColumns", signableDataViewInputColumns);
			}
			else
			{
				// For formats before 58 the columns are written as the same JSON string the
				// deserializing constructor parses, and the input type is not written, so it reads
				// back as DataView. Each node is treated as a SignableDataViewInputColumn and only
				// name and type are kept, so every column reads back as required.
				List<JsonBundle> signablesList = new List<JsonBundle>();
				foreach(SignableNode node in signableDataViewInputColumns.SignableNodes)
				{
					SignableDataViewInputColumn column = node as SignableDataViewInputColumn;
					signablesList.Add(column.SerializeToJsonFor120());
				}
				var bundle = new JsonBundle {
					["SignableDataViewInputColumns"] = signablesList.ToArray(),
				};
				info.AddValue("SignableDataViewInputColumns", bundle.ToJson());
			}
		}

		public override void AddManagedExpressions(List<SignableManagedExpression> managedExpressions)
		{
			impl.AddManagedExpressions(managedExpressions);
		}

		private readonly SignableDataFunctionInputExpressionImpl impl;
		private readonly DataFunctionInputType dataFunctionInputType;
		private readonly uint maxItems;
		private readonly uint minItems;
		private readonly bool uniqueItems;
		/// <summary>
		/// Null when a stream older than 58 had no column string.
		/// </summary>
		private readonly SignableImmutableList signableDataViewInputColumns;
	}
}
