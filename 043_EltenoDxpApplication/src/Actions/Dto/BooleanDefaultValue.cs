/*
 * Carries a named checkbox state and converts it with Newtonsoft.Json to and from a JSON object
 * with the keys name and isChecked.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions.Dto
{
    [TypeScriptDto("Application/DataFunctionInputControl", "BooleanDefaultValue")]
    internal class BooleanDefaultValue : IJsonable
    {
        public BooleanDefaultValue(String name, Boolean isChecked)
        {
            Name = name;
            IsChecked = isChecked;
        }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("isChecked")]
        public Boolean IsChecked { get; set; }

        public String ToJson() => JsonConvert.SerializeObject(this);
        /// <summary>
        /// Deserialization goes through the two-argument constructor, which Newtonsoft matches to
        /// these keys by parameter name.
        /// </summary>
        public static BooleanDefaultValue FromJson(String json) => JsonConvert.DeserializeObject<BooleanDefaultValue>(json);
    }
}
