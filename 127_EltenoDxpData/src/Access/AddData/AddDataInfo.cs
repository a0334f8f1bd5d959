/*
 * Describes where added data goes: a destination kind plus, for destinations tied to an existing
 * table or source, the table id, producer id and table name. FromJson checks that each destination
 * has the ids it needs. ToJson writes them back with a localized description. TryGetTargetTable
 * resolves the table id against a DataManager.
 */
using System;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal class AddDataInfo
	{
		private readonly DataDestination dataDestination;
		private readonly Guid targetProducerId;
		private readonly Guid targetTableId;
		private readonly string targetTableName;

		/// <summary>
		/// Guid.Empty marks the absent ids, which TryGetTargetTable treats as no target table.
		/// </summary>
		public AddDataInfo(DataDestination dataDestination) : this(dataDestination, Guid.Empty, Guid.Empty, null)
		{
		}

		public AddDataInfo(DataDestination dataDestination, Guid targetProducerId, Guid targetTableId, string targetTableName)
		{
			this.dataDestination = dataDestination;
			this.targetProducerId = targetProducerId;
			this.targetTableId = targetTableId;
			this.targetTableName = targetTableName;
		}

		public DataDestination DataDestination { get { return this.dataDestination; } }
		public Guid TargetProducerId { get { return this.targetProducerId; } }
		public Guid TargetTableId { get { return this.targetTableId; } }

		public static AddDataInfo FromJson(JsonBundle bundle)
		{
			// A missing dataDestination key defaults to AddData, which needs no target table.
			DataDestination dataDestination = (DataDestination) bundle.GetInt("dataDestination", (int) DataDestination.AddData);
			Guid targetProducerId = Guid.Empty;
			Guid targetTableId;
			string targetTableName = null;

			// Only AddData and AddImportedTables may omit the table id. The other listed
			// destinations throw, and unlisted values such as EditDataFunctionOutput throw
			// EnumNotImplementedException. The table name is read only when an id is present.
			if (!bundle.TryGetGuid("targetTableId", out targetTableId))
			{
				switch (dataDestination)
				{
					case DataDestination.AddData:
					case DataDestination.AddImportedTables:
						targetTableId = Guid.Empty;
						break;
					case DataDestination.ReplaceTable:
					case DataDestination.AddRows:
					case DataDestination.ReplaceSource:
					case DataDestination.AddColumns:
						throw ExceptionHelper.InvalidOperation("Invalid target table id");
					default:
						throw new EnumNotImplementedException<DataDestination>(dataDestination);
				}
			}
			else
			{
				targetTableName = bundle.GetString("targetTableName", null);
			}

			// Of all destinations, only ReplaceSource requires a producer id.
			if (!bundle.TryGetGuid("targetProducerId", out targetProducerId) && dataDestination == DataDestination.ReplaceSource)
			{
				throw ExceptionHelper.InvalidOperation("Invalid target producer id");
			}

			return new AddDataInfo(dataDestination, targetProducerId, targetTableId, targetTableName);
		}

		public JsonBundle ToJson()
		{
			string description = GetDescription();

			// Only the destination, description and ids are written; targetTableName is not
			// included.
			return new JsonBundle
				   {
						 ["dataDestination"] = (int)this.dataDestination,
						 ["description"] = description,
						 ["targetTableId"] = this.targetTableId,
						 ["targetProducerId"] = this.targetProducerId,
					 };
		}

		private string GetDescription()
		{
			string format;

			// AddImportedTables returns its text unformatted, and unlisted destinations such as
			// AddData get null. The others insert targetTableName into their format string.
			switch (this.dataDestination)
			{
				case DataDestination.AddColumns:
					format = Resources.AddDataInfo_AddColumnsToTable;
					break;
				case DataDestination.AddRows:
					format = Resources.AddDataInfo_AddRowsToTable;
					break;
				case DataDestination.ReplaceSource:
					format = Resources.AddDataInfo_ReplaceSourceInTable;
					break;
				case DataDestination.ReplaceTable:
					format = Resources.AddDataInfo_ReplaceTable;
					break;
				case DataDestination.AddImportedTables:
					return Resources.AddDataInfo_AddImportedTables;
				case DataDestination.EditDataFunctionOutput:
					format = Resources.AddDataInfo_EditDataFunctionOutput;
					break;
				default:
					return null;
			}

			return Localization.Format(format, this.targetTableName);
		}

		public bool TryGetTargetTable(DataManager dataManager, out DataTable targetTable)
		{
			Guid empty = Guid.Empty;
			// An empty id short-circuits before the dictionary lookup, so a flow without a target
			// always reports no table.
			if (empty.Equals(TargetTableId) || !dataManager.Tables.TryGetValue(TargetTableId, out targetTable))
			{
				targetTable = null;
				return false;
			}

			return true;
		}
	}
}
