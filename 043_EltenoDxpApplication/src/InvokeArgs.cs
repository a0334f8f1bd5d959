using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
    using Newtonsoft.Json;

    /// <summary>
    /// ActionInvocation arguments coming from TypeScript.
    /// </summary>
    [TypeScriptDto("Application/Application", "InvokeArgs")]
    internal class InvokeArgs : IJsonable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InvokeArgs(Guid actionId, InvocationMethod invocationMethod, bool forceConsentDialog, Guid? triggerId = null)
        {
            // Every value is copied as given. A null triggerId is left out when written to JSON
            // because of its NullValueHandling setting.
            this.ActionId = actionId;
            this.InvocationMethod = invocationMethod;
            this.ForceConsentDialog = forceConsentDialog;
            // TriggerId is optional and stays null unless the caller passes one.
            this.TriggerId = triggerId;
        }

        /// <summary>
        /// The action id to run.
        /// </summary>
        [JsonProperty("actionId")]
        public Guid ActionId { get; set; }

        /// <summary>
        /// How the action has been invoked.
        /// </summary>
        [JsonProperty("invocationMethod")]
        public InvocationMethod InvocationMethod { get; set; }

        /// <summary>
        /// The optional trigger id.
        /// </summary>
        [JsonProperty("triggerId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? TriggerId { get; set; }

        /// <summary>
        /// Whether to force a consent dialog, if possible
        /// </summary>
        [JsonProperty("forceConsentDialog")]
        public bool ForceConsentDialog { get; set; }

        /// <summary>
        /// Serializes this object to a JSON string
        /// </summary>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Deserializes a JSON string
        /// </summary>
        public static InvokeArgs FromJson(string json) => JsonConvert.DeserializeObject<InvokeArgs>(json);
    }
}
