/*
 * Pairs an input name with the column origin recorded for it, and persists both under the keys
 * "InputName" and "ColumnOrigin".
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal class ExternalActionInputColumnOrigin : ISerializable
	{
		private readonly string inputName;
		private readonly ColumnOrigin columnOrigin;

		public ExternalActionInputColumnOrigin(string inputName, ColumnOrigin columnOrigin)
		{
			this.inputName = inputName;
			this.columnOrigin = columnOrigin;
		}

		/// <summary>
		/// Reads the same two keys that GetObjectData writes. Renaming either key stops previously
		/// saved instances from loading.
		/// </summary>
		public ExternalActionInputColumnOrigin(SerializationInfo info, StreamingContext context)
		{
			inputName = info.GetString("InputName");
			columnOrigin = info.GetValue<ColumnOrigin>("ColumnOrigin");
			
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("InputName", inputName);
			info.AddValue("ColumnOrigin", columnOrigin);
		}

		public string InputName
		{
			get { return inputName; }
		}

		public ColumnOrigin ColumnOrigin
		{
			get { return columnOrigin; }
		}
	}
}
