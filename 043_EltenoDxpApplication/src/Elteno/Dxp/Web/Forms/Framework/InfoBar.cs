/*
 * Carries items for an info bar as JSON. Label holds display text with an optional tooltip, and
 * InfoBarPage holds a page's title, visibility, Guid and an expression string.
 */
using System;
using Elteno.Dxp.Internal;
using Newtonsoft.Json;

namespace Elteno.Dxp.Web.Forms.Framework {
    [TypeScriptDto("Application/InfoBar", "Label")]
    internal class Label : IJsonable {

        public Label(string text, string tooltip = null) {
            Text = text;
            Tooltip = tooltip;
        }

        [JsonProperty("text")]
        public string Text { get; set; }

        /// <summary>
        /// Because of NullValueHandling.Ignore, new Label("Rows") serializes as {"text":"Rows"}.
        /// Text has no such setting, so a null Text is still written.
        /// </summary>
        [JsonProperty("tooltip", NullValueHandling = NullValueHandling.Ignore)]
        public string Tooltip { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static Label FromJson(string json) {
            return JsonConvert.DeserializeObject<Label>(json);
        }

    }
    /// <summary>
    /// The C# class is named InfoBarPage while the attribute gives the name "Page". Its JSON keys
    /// come only from the JsonProperty strings.
    /// </summary>
    [TypeScriptDto("Application/InfoBar", "Page")]
    internal class InfoBarPage : IJsonable {

        public InfoBarPage(string title, bool visible, Guid id, string expression) {
            Title = title;
            Visible = visible;
            Id = id;
            Expression = expression;
        }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("visible")]
        public bool Visible { get; set; }

        /// <summary>
        /// Written as a hyphenated Guid string; a missing key reads back as Guid.Empty.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("expression")]
        public string Expression { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static InfoBarPage FromJson(string json) {
            return JsonConvert.DeserializeObject<InfoBarPage>(json);
        }

    }
}
