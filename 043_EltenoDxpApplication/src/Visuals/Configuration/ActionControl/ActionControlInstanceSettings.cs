/*
 * Carries one action trigger's state between this code and a JSON client, in the shape of a
 * TypeScript DTO. Null optional fields are left out of the JSON, and the trigger type is written
 * as its enum name instead of a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Application.Visuals.Configuration.ActionControl
{
    [TypeScriptDto("Visuals/Configuration/Properties/ActionControlInstance", "ActionControlInstanceSettings")]
    internal class ActionControlInstanceSettings : IJsonable
    {
        /// <summary>
        /// Only the trigger type and merge key are required. Reading settings also fills the target
        /// name and icon, while the operation and action id arrive with client edits.
        /// </summary>
        public ActionControlInstanceSettings(
            Actions.ActionTriggerAccessPointDisplay triggerType,
            string mergeKey,
            string targetName = null,
            ActionControlInstanceOperation? operation = default,
            Guid? actionId = default,
            ActionIcon? icon = default)
        {
            TriggerType = triggerType;
            MergeKey = mergeKey;
            TargetName = targetName;
            Operation = operation;
            ActionId = actionId;
            Icon = icon;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("triggerType")]
        public Actions.ActionTriggerAccessPointDisplay TriggerType { get; set; }

        [JsonProperty("targetName", NullValueHandling = NullValueHandling.Ignore)]
        public string TargetName { get; set; }

        /// <summary>
        /// Must equal a trigger's document node id as text to be matched when settings are set; an
        /// unmatched key is ignored.
        /// </summary>
        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        /// <summary>
        /// Null means the entry changes only the trigger type.
        /// </summary>
        [JsonProperty("operation", NullValueHandling = NullValueHandling.Ignore)]
        public ActionControlInstanceOperation? Operation { get; set; }

        /// <summary>
        /// Used only by the attach operation to pick the external action whose node id matches.
        /// </summary>
        [JsonProperty("actionId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ActionId { get; set; }

        [JsonProperty("icon", NullValueHandling = NullValueHandling.Ignore)]
        public ActionIcon? Icon { get; set; }

        /// <see cref="IJsonable.ToJson"/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <see cref="IJsonable.FromJson"/>
        public static ActionControlInstanceSettings FromJson(string json) =>
            JsonConvert.DeserializeObject<ActionControlInstanceSettings>(json);
    }
}
