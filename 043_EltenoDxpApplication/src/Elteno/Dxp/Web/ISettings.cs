/*
 * Carries the settings for a review-trust dialog as one JSON object. These are display strings for
 * the title, header, checkbox, button tooltip and an untrusted-author message, flags for trust
 * toggling and form wrapping, four sizes, a child Guid and a help id. Keys are PascalCase and
 * match the property names. Despite its I-prefixed name, ISettings is a concrete class and is
 * constructed directly.
 */
using System;
using Elteno.Dxp.Internal;
using Newtonsoft.Json;

namespace Elteno.Dxp.Web {
    [TypeScriptDto("Application/ReviewTrust", "ISettings")]
    internal class ISettings : IJsonable {

        /// <summary>
        /// Thirteen positional values, with six strings in a row followed by four doubles. Swapped
        /// arguments of the same type compile unnoticed.
        /// </summary>
        public ISettings(bool canToggleTrust, string titleText, string headerText, string checkboxText, string trustButtonTooltip, string authorCouldNotBeTrustedMessage, bool wrapInForm, double width, double height, double minimumWidth, double minimumHeight, Guid childId, string helpId) {
            CanToggleTrust = canToggleTrust;
            TitleText = titleText;
            HeaderText = headerText;
            CheckboxText = checkboxText;
            TrustButtonTooltip = trustButtonTooltip;
            AuthorCouldNotBeTrustedMessage = authorCouldNotBeTrustedMessage;
            WrapInForm = wrapInForm;
            Width = width;
            Height = height;
            MinimumWidth = minimumWidth;
            MinimumHeight = minimumHeight;
            ChildId = childId;
            HelpId = helpId;
        }

        [JsonProperty("CanToggleTrust")]
        public bool CanToggleTrust { get; set; }

        [JsonProperty("TitleText")]
        public string TitleText { get; set; }

        [JsonProperty("HeaderText")]
        public string HeaderText { get; set; }

        [JsonProperty("CheckboxText")]
        public string CheckboxText { get; set; }

        [JsonProperty("TrustButtonTooltip")]
        public string TrustButtonTooltip { get; set; }

        [JsonProperty("AuthorCouldNotBeTrustedMessage")]
        public string AuthorCouldNotBeTrustedMessage { get; set; }

        [JsonProperty("WrapInForm")]
        public bool WrapInForm { get; set; }

        /// <summary>
        /// The sizes are doubles, so a width of 400 is written as 400.0. Nothing here checks that
        /// MinimumWidth and MinimumHeight stay at or below Width and Height.
        /// </summary>
        [JsonProperty("Width")]
        public double Width { get; set; }

        [JsonProperty("Height")]
        public double Height { get; set; }

        [JsonProperty("MinimumWidth")]
        public double MinimumWidth { get; set; }

        [JsonProperty("MinimumHeight")]
        public double MinimumHeight { get; set; }

        [JsonProperty("ChildId")]
        public Guid ChildId { get; set; }

        [JsonProperty("HelpId")]
        public string HelpId { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Missing keys read back as null strings, false flags, 0 sizes and Guid.Empty.
        /// </summary>
        public static ISettings FromJson(string json) {
            return JsonConvert.DeserializeObject<ISettings>(json);
        }

    }
}
