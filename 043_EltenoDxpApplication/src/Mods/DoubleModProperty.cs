/*
 * Holds a double mod property and copies it to and from a JSON bundle under the key "value", in
 * the same way as the boolean property type.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
    [PersistenceVersion(47, 0), PersistenceCompatibilityTypeAdded(47, 0)]
    [Serializable()]
    [DoNotUseOutsideAssembly]
    internal sealed class DoubleModProperty : ModProperty<double>
    {
        public DoubleModProperty(string name, double initialValue) : base(name, initialValue) { }
        public DoubleModProperty(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void WriteToBundle(JsonBundle bundle)
        {
            bundle.Add("value", Value);
        }

        public override void SetFromBundle(JsonBundle value)
        {
            // Reads the key that WriteToBundle writes, passing 0d as the second argument where the
            // boolean version passes false.
            Value = value.GetDouble("value", 0d);
        }
    }
}
