using System;
using System.Runtime.Serialization;


using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// A text property of a mod visualization, declared in the mod manifest with type "string".
	/// </summary>
	[Serializable]
	[PersistenceVersion(47, 0)]
	[PersistenceCompatibilityTypeAdded(47, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class StringModProperty : ModProperty<string>
	{

		public StringModProperty(string name, string initialValue)
			: base(name, initialValue)
		{
		}

		public StringModProperty(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override void WriteToBundle(JsonBundle bundle)
		{
			bundle.Add("value", Value);
		}

		public override void SetFromBundle(JsonBundle bundle)
		{
			// A missing "value" key sets the property to the empty string.
			Value = bundle.GetString("value", string.Empty);
		}

	}
}
