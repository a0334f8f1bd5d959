/*
 * Holds a boolean mod property and copies it to and from a JSON bundle under the key "value";
 * SetFromBundle reads back what WriteToBundle writes.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
    [PersistenceVersion(47, 0), PersistenceCompatibilityTypeAdded(47, 0)]
    [Serializable()]
    internal sealed class BoolModProperty : ModProperty<bool>
    {
        public BoolModProperty(string name, bool initialValue) : base(name, initialValue) { }
        /// <summary>
        /// Deserialization constructor that the runtime calls for this [Serializable] type.
        /// </summary>
        public BoolModProperty(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void WriteToBundle(JsonBundle bundle)
        {
            bundle.Add("value", Value);
        }

        public override void SetFromBundle(JsonBundle value)
        {
            Value = value.GetBool("value", false);
        }
   }
}
