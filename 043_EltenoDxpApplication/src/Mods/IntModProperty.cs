/*
 * An integer mod property, persisted through the serialization constructor and through a
 * JsonBundle under the key "value". SetFromBundle passes 0 as the fallback value.
 */
using System;
using System.Runtime.Serialization;


using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
	[Serializable]
	[PersistenceVersion(47, 0)]
	[PersistenceCompatibilityTypeAdded(47, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class IntModProperty : ModProperty<int>
	{

		public IntModProperty(string name, int initialValue)
			: base(name, initialValue)
		{
		}

		public IntModProperty(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override void WriteToBundle(JsonBundle bundle)
		{
			bundle.Add("value", Value);
		}

		public override void SetFromBundle(JsonBundle bundle)
		{
			Value = bundle.GetInt("value", 0);
		}

	}
}
