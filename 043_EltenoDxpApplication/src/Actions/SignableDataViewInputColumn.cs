/*
 * Holds one column of a data-view input: a name, a primitive parameter type and a required flag,
 * serialized as three fields, plus a JSON form that SignableDataViewInput uses for formats before
 * 58.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(58, 0)]
	internal sealed class SignableDataViewInputColumn : SignableNode
	{
		public SignableDataViewInputColumn(string name, PrimitiveParameterType type, bool required)
		{
			this.name = name;
			this.type = type;
			this.required = required;
		}

		public SignableDataViewInputColumn(SerializationInfo info, StreamingContext context)
		{
			name = info.GetValue<string>("Name");
			type = info.GetValue<PrimitiveParameterType>("Type");
			required = info.GetValue<bool>("Required");
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", name);
			info.AddValue("Type", type);
			info.AddValue("Required", required);
		}

		/// <summary>
		/// Required is left out, so a column read back from this form is always required.
		/// </summary>
		internal JsonBundle SerializeToJsonFor120()
		{
			var bundle = new JsonBundle {
				["Name"] = name,
				["Type"] = type
			};
			return bundle;
		}

		internal SignableDataViewInputColumn(JsonBundle bundle)
		{
			// If Type is missing or does not parse, TryParse leaves type at the enum's default
			// value instead of throwing.
			Enum.TryParse(bundle.GetString("Type", null), out type);
			name = bundle.GetString("Name", null);
			required = true;
		}

		private readonly string name;
		private readonly PrimitiveParameterType type;
		private readonly bool required;
	}
}
