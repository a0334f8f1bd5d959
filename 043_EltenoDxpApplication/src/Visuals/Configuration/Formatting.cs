/*
 * Defines three JSON settings objects for axis formatting. ShowFormattingSettings names a
 * formatting key with a node identifier and an optional merge key. FormattingItem pairs a merge
 * key with a formatter value plus an optional checked state and tags. KpiFormattingAxisSettings
 * carries axis and visual identifiers with optional formatting, expression text and an operation
 * flag. Each class writes itself with ToJson and reads itself back with FromJson using
 * Newtonsoft.Json defaults, and null properties marked NullValueHandling.Ignore are left out of
 * the output.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Configuration;


namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Defines settings for the formatting controls displayed in the Axis configuration menu.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Formatting", "ShowFormattingSettings")]
    internal class ShowFormattingSettings : IJsonable
    {
        /// <summary>
        /// mergeKey is optional, and when it is null no "mergeKey" key is written; key and nodeId
        /// are always written.
        /// </summary>
        public ShowFormattingSettings(AxisFormattingKey key, Guid nodeId, string mergeKey = null)
        {
            Key = key;
            NodeId = nodeId;
            MergeKey = mergeKey;
        }

        [JsonProperty("key")]
        public AxisFormattingKey Key { get; set; }

        [JsonProperty("mergeKey", NullValueHandling = NullValueHandling.Ignore)]
        public string MergeKey { get; set; }

        /// <summary>
        /// Important: An ID is not the same thing as a display name. The ID is often non-human readable and could be a long string, like "cf59ed08-7f2c-49dd-a062-0ba41f7819f3". 
        /// You shouldn't really show it to users, and even if you did, there isn't much to be gained from doing it.
        /// </summary>
        [JsonProperty("nodeId")]
        public Guid NodeId { get; set; }


        /// <summary>
        /// Properties are written in declaration order, so mergeKey comes before nodeId in the text
        /// even though the constructor takes nodeId first.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ShowFormattingSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ShowFormattingSettings>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Formatting", "FormattingItem")]
    internal class FormattingItem : IJsonable
    {
        /// <summary>
        /// isChecked is tri-state: null omits the key, while true or false is written. A null tag
        /// array is likewise omitted.
        /// </summary>
        public FormattingItem(string mergeKey, FormatterKey value, bool? isChecked = null, string[] tag = null)
        {
            MergeKey = mergeKey;
            Value = value;
            IsChecked = isChecked;
            Tag = tag;
        }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("value")]
        public FormatterKey Value { get; set; }

        [JsonProperty("isChecked", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsChecked { get; set; }

        [JsonProperty("tag", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Tag { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static FormattingItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<FormattingItem>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/KpiYAxis", "KpiFormattingAxisSettings")]
    internal class KpiFormattingAxisSettings : IJsonable
    {
        /// <summary>
        /// Unlike AxisSettings, which holds its expression as IgnoreObject&lt;IExpression&gt;, this
        /// class keeps the expression as a plain string.
        /// </summary>
        public KpiFormattingAxisSettings(IgnoreObjectValueType<Guid> axisId, IgnoreObjectValueType<Guid> visualId, AxisFormattingSettings formatting = null,
                                         string expression = null, bool? operationIsSetFormatting = null)
        {
            AxisId = axisId;
            VisualId = visualId;
            Formatting = formatting;
            Expression = expression;
            OperationIsSetFormatting = operationIsSetFormatting;
        }

        [JsonProperty("axisId")]
        public IgnoreObjectValueType<Guid> AxisId { get; set; }

        [JsonProperty("visualId")]
        public IgnoreObjectValueType<Guid> VisualId { get; set; }

        [JsonProperty("formatting", NullValueHandling = NullValueHandling.Ignore)]
        public AxisFormattingSettings Formatting { get; set; }

        [JsonProperty("expression", NullValueHandling = NullValueHandling.Ignore)]
        public string Expression { get; set; }

        /// <summary>
        /// Nullable flag: null leaves the key out, and only an explicit true or false reaches the
        /// JSON.
        /// </summary>
        [JsonProperty("operationIsSetFormatting", NullValueHandling = NullValueHandling.Ignore)]
        public bool? OperationIsSetFormatting { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Deserializes through the constructor, since the class has no parameterless one.
        /// </summary>
        public static KpiFormattingAxisSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<KpiFormattingAxisSettings>(json);
        }
    }

}
