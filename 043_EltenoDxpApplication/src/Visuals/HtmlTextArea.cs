/*
 * Holds HTML content for a visualization together with its interactive controls, images, action
 * links, custom scripts and CSS-style background settings, and produces displayable or exportable
 * HTML from it. Controls live in a separate collection and appear in the HTML only as tokens, so
 * setting the content first drops controls whose token is gone and then drops action links that no
 * remaining control references. Serialization writes every property; on a clone it also records
 * the pre-clone control ids in order, so the deserializing constructor can rewrite the tokens to
 * the clones' new ids. Documents persisted before major version 13 get default background settings
 * and an empty script collection. A nested converter maps between a 1-to-7 font size scale and
 * point sizes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Html;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using StringExtensions = Elteno.Dxp.Internal.StringExtensions;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// An HTML text area (can both have static texts and interactive controls) visualization.
    /// </summary>
    /// <remarks>
    /// This visualization is only sensible in certain contexts, e.g. in the Web Player or for HTML export via the File menu.
    /// </remarks>
    [Serializable]
    [ToolContext]
    [ApiVersion("3.1.0")]
    [PersistenceVersion(17, 0)]
    public class HtmlTextArea : VisualContent
    {
        #region Constants

        /// <summary>
        /// Used as the initial background in the constructor, as the fallback when older documents
        /// carry no background, and by ResetBackgroundColor.
        /// </summary>
        internal const string DefaultBackgroundColor = "#ffffff";

        #endregion

        #region Fields

        /// <summary>
        /// Shared by every instance; used for the sanitation log messages and for the warning
        /// written when no notification service is available.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HtmlTextArea));

        /// <summary>
        /// Action links used by action controls; anything no ActionControl references is removed by
        /// RemoveNonReferencedActionLinks.
        /// </summary>
        private readonly ActionLinkCollection actionLinks;
        /// <summary>
        /// Stores the color as an HTML color string, not as a Color; BackgroundColor converts in
        /// both directions.
        /// </summary>
        private readonly UndoableProperty<string> backgroundColor;
        /// <summary>
        /// Holds a key into the images collection, not image data; null means no background image.
        /// </summary>
        private readonly UndoableProperty<string> backgroundImage;
        private readonly UndoableProperty<HtmlTextAreaBackgroundImageHorizontalPosition> backgroundImageHorizontalPosition;
        private readonly UndoableProperty<HtmlTextAreaBackgroundImageVerticalPosition> backgroundImageVerticalPosition;
        private readonly UndoableProperty<HtmlTextAreaBackgroundImageRepeatMode> backgroundImageRepeatMode;
        /// <summary>
        /// Each control is placed in the HTML by its token, and the order of this collection is
        /// relied on when a clone rewrites tokens.
        /// </summary>
        private readonly HtmlTextAreaControlCollection controls;
        private readonly ManagedJavaScriptCollection customJavaScripts;
        /// <summary>
        /// Raw HTML as last set; may hold control tokens and may be null.
        /// </summary>
        private readonly UndoableProperty<string> htmlContent;
        private readonly ImageCollection images;

        #endregion

        #region Constructors

        /// <summary>
        /// For internal use only.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal HtmlTextArea()
        {
            // The out parameters assign the readonly fields, so every field must be created here
            // or in the deserializing constructor.
            CreateProperty(PropertyNames.HtmlContent, out this.htmlContent, null);
            CreateProperty(PropertyNames.BackgroundColor, out this.backgroundColor, DefaultBackgroundColor);
            CreateProperty(PropertyNames.BackgroundImage, out this.backgroundImage, null);
            CreateProperty(PropertyNames.BackgroundImageHorizontalPosition, out this.backgroundImageHorizontalPosition, HtmlTextAreaBackgroundImageHorizontalPosition.Left);
            CreateProperty(PropertyNames.BackgroundImageVerticalPosition, out this.backgroundImageVerticalPosition, HtmlTextAreaBackgroundImageVerticalPosition.Top);
            CreateProperty(PropertyNames.BackgroundImageRepeatMode, out this.backgroundImageRepeatMode, HtmlTextAreaBackgroundImageRepeatMode.Repeat);
            CreateReadOnlyProperty(PropertyNames.Images, new ImageCollection(), out this.images);
            CreateReadOnlyProperty(PrivatePropertyNames.ActionLinks, new ActionLinkCollection(), out this.actionLinks);
            CreateReadOnlyProperty(PrivatePropertyNames.Controls, new HtmlTextAreaControlCollection(), out this.controls);
            CreateReadOnlyProperty(PrivatePropertyNames.CustomJavaScripts, new ManagedJavaScriptCollection(), out this.customJavaScripts);

            // New text areas start excluded from bookmarks.
            IncludeInBookmark = false;
        }

        /// <summary>
        /// Creates a new <see cref="HtmlTextArea"/>.
        /// </summary>
        /// <param name="info">The object to be populated with serialized data.</param>
        /// <param name="context">The destination for this serialization.</param>
        protected HtmlTextArea(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Content, font, images, action links and controls are read for every persisted
            // version; the background and script fields are read further down depending on the
            // version.
            DeserializeProperty(info, context, PropertyNames.HtmlContent, out this.htmlContent);
            DeserializeProperty(info, context, (FontPropertyName)PrivatePropertyNames.Font);
            DeserializeReadOnlyProperty(info, context, PropertyNames.Images, out this.images);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ActionLinks, out this.actionLinks);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Controls, out this.controls);

            // Only for clones: persisted loads keep their ids and tokens as written.
            if (context.IsCloneSerialization())
            {
                // During the clone operation, the cloned controls are assigned new unique ids. Consequently, the token representation
                // of the controls' ids (found in the cloned html content for each control) will be outdated.
                // Use the cloned control ids (stored in info) to replace the tokens in the cloned html content with 
                // token representations of the new control ids.
                var originalControlIds = ((List<Guid>)info.GetValue("ControlIdsBeforeClone", typeof(List<Guid>)));

                // Null content is treated as empty so the replacement loop still runs without
                // throwing.
                var htmlWithCorrectIds = htmlContent.Value ?? string.Empty;
                // Pairs ids by position: originalControlIds[i] must belong to the control now at
                // Controls[i]. For example, if the original control A at index 0 was cloned as A',
                // the token for A becomes the token for A'. GetObjectData writes the list in the
                // same enumeration order.
                for (int i = 0; i < originalControlIds.Count; i++)
                {
                    htmlWithCorrectIds = htmlWithCorrectIds.ReplaceOrdinal(
                        HtmlTextAreaControl.GenerateToken(originalControlIds[i]),
                        HtmlTextAreaControl.GenerateToken(Controls[i].Id));
                }

                // Writes the rewritten content straight to the property, not through the
                // HtmlContent setter, so no pruning of controls or action links happens here.
                htmlContent.Value = htmlWithCorrectIds;
            }

            // The version the document was written with decides which of the later fields exist in
            // info.
            var persistedVersion = this.GetPersistedVersion(info, context, typeof(HtmlTextArea));
            if (persistedVersion.MajorVersion < 8)
            {
                // Documents written before major version 8 are excluded from bookmarks.
                IncludeInBookmark = false;
            }

            // Pruning is deferred until the whole graph is deserialized, so it runs against the
            // final content and controls; controls are registered first because the action-link
            // pass looks at the controls that remain.
            if (context.IsPersistenceSerialization())
            {
                DeserializationContext.AddPostDeserializationCallback(context, RemoveNonReferencedControls);
                DeserializationContext.AddPostDeserializationCallback(context, RemoveNonReferencedActionLinks);
            }

            // Before major version 13 the background settings and custom scripts were not
            // persisted, so they are created with the same defaults as the internal constructor;
            // the readonly fields still have to be assigned on this path.
            if (persistedVersion.MajorVersion < 13)
            {
                CreateProperty(PropertyNames.BackgroundColor,out this.backgroundColor, DefaultBackgroundColor);
                CreateProperty(PropertyNames.BackgroundImage, out this.backgroundImage, null);
                CreateProperty(PropertyNames.BackgroundImageHorizontalPosition, out this.backgroundImageHorizontalPosition, HtmlTextAreaBackgroundImageHorizontalPosition.Left);
                CreateProperty(PropertyNames.BackgroundImageVerticalPosition, out this.backgroundImageVerticalPosition, HtmlTextAreaBackgroundImageVerticalPosition.Top);
                CreateProperty(PropertyNames.BackgroundImageRepeatMode, out this.backgroundImageRepeatMode, HtmlTextAreaBackgroundImageRepeatMode.Repeat);
                CreateReadOnlyProperty(PrivatePropertyNames.CustomJavaScripts, new ManagedJavaScriptCollection(), out this.customJavaScripts);
            }
            else
            {
                // From version 13 on, these are read from info; GetObjectData writes them for
                // every save.
                DeserializeProperty(info, context, PropertyNames.BackgroundColor, out this.backgroundColor);
                DeserializeProperty(info, context, PropertyNames.BackgroundImage, out this.backgroundImage);
                DeserializeProperty(info, context, PropertyNames.BackgroundImageHorizontalPosition, out this.backgroundImageHorizontalPosition);
                DeserializeProperty(info, context, PropertyNames.BackgroundImageVerticalPosition, out this.backgroundImageVerticalPosition);
                DeserializeProperty(info, context, PropertyNames.BackgroundImageRepeatMode, out this.backgroundImageRepeatMode);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CustomJavaScripts, out this.customJavaScripts);
            }
        }

        /// <summary>
        /// The HTML content.
        /// </summary>
        [ApiVersion("3.1.0")]
        public string HtmlContent
        {
            // Returns the stored HTML with its control tokens, unsanitized;
            // GetSanitizedHtmlContent gives the display form.
            get
            {
                return htmlContent.Value;
            }

            [ApiVersion("3.1.0")]
            set
            {
                // Setting the content and pruning run in one transaction. Controls are pruned
                // before action links, so a link used only by a control whose token was removed is
                // dropped as well.
                Transactions.ExecuteTransaction(() =>
                {
                    htmlContent.Value = value;
                    this.RemoveNonReferencedControls();
                    this.RemoveNonReferencedActionLinks();
                });
            }
        }

        /// <summary>
        /// Scripts sent to host web page middleware when the visualization is rendered or refreshed.
        /// </summary>
        [ApiVersion("12.0.0")]
        public HtmlTextAreaScriptCollection Scripts
        {
            // A new wrapper is created on each access.
            get
            {
                return new HtmlTextAreaScriptCollection(this);
            }
        }

        /// <summary>
        /// The collection of images to be embedded in the HTML when exporting this visualization as HTML.
        /// </summary>
        [ApiVersion("3.1.0")]
        public ImageCollection Images
        {
            get
            {
                return images;
            }
        }

        /// <summary>
        /// Exposes the shared collection itself, so changes made through it affect this text area.
        /// </summary>
        internal ActionLinkCollection ActionLinks
        {
            get { return actionLinks; }
        }

        internal Color BackgroundColor
        {
            // Parses the stored HTML color string into a Color on every read.
            get { return ColorTranslator.FromHtml(backgroundColor.Value); }
            // ColorTranslator.ToHtml gives a "#rrggbb" string for unnamed colors and the color's
            // name for named ones, so the stored string is whichever of these the assigned color
            // yields.
            set { backgroundColor.Value = ColorTranslator.ToHtml(value); }
        }

        /// <summary>
        /// Returns the stored string exactly as set, without parsing it.
        /// </summary>
        internal string BackgroundColorHex
        {
            get { return backgroundColor.Value; }
        }

        internal SfImage BackgroundImage
        {
            // Resolves the stored key through the images collection and returns null when that
            // yields no bytes; a new image object is built from the bytes on each read.
            get
            {
                if (this.Images.TryGetImageBytes(backgroundImage.Value, out byte[] bytes))
                {
                    return bytes.ToImage(false);
                }

                return null;
            }

            set
            {
                // Removing the old image, adding the new one and storing its key form one
                // transaction.
                Transactions.ExecuteTransaction(()=>
                {
                    // The old entry is removed before the new one is added, so the collection
                    // never keeps a stale background image.
                    string oldKey = backgroundImage.Value;
                    if (this.Images.Contains(oldKey))
                    {
                        //Remove the old image from the image collection. We know no other
                        //components depend on the background image.
                        this.Images.Remove(oldKey);
                    }
                
                    if (value != null)
                    {
                        // The collection chooses the key; only that key is kept in the
                        // backgroundImage property.
                        string imageKey = this.Images.AddFromImage(value);
                        backgroundImage.Value = imageKey;
                    }
                    else
                    {
                        //Remove references from the CSS -> html
                        backgroundImage.Value = null;
                    }
                });

            }
        }

        /// <summary>
        /// The raw key, which may be null when no background image is set.
        /// </summary>
        internal string BackgroundImageKey
        {
            get { return backgroundImage.Value; }
        }

        /// <summary>
        /// Builds a CSS background-position value as "horizontal vertical". For example, Center and
        /// Bottom give "center bottom"; a value outside the listed cases falls back to "left" or
        /// "top".
        /// </summary>
        internal string BackgroundImagePosition
        {

            get
            {
                string position = string.Empty;
                switch (backgroundImageHorizontalPosition.Value)
                {
                    case (HtmlTextAreaBackgroundImageHorizontalPosition.Left):
                        position += "left";
                        break;
                    case (HtmlTextAreaBackgroundImageHorizontalPosition.Center):
                        position += "center";
                        break;
                    case (HtmlTextAreaBackgroundImageHorizontalPosition.Right):
                        position += "right";
                        break;
                    default:
                        position += "left";
                        break;
                }
                // The single space separates the two keywords in the CSS value.
                position += " ";
                switch (backgroundImageVerticalPosition.Value)
                {
                    case (HtmlTextAreaBackgroundImageVerticalPosition.Top):
                        position += "top";
                        break;
                    case (HtmlTextAreaBackgroundImageVerticalPosition.Center):
                        position += "center";
                        break;
                    case (HtmlTextAreaBackgroundImageVerticalPosition.Bottom):
                        position += "bottom";
                        break;
                    default:
                        position += "top";
                        break;
                }

                return position;
            }
        }

        internal HtmlTextAreaBackgroundImageHorizontalPosition BackgroundImageHorizontalPosition
        {
            get { return backgroundImageHorizontalPosition.Value; }
            set { backgroundImageHorizontalPosition.Value = value; }
        }

        internal HtmlTextAreaBackgroundImageVerticalPosition BackgroundImageVerticalPosition
        {
            get { return backgroundImageVerticalPosition.Value; }
            set { backgroundImageVerticalPosition.Value = value; }
        }

        /// <summary>
        /// Maps the stored mode to its CSS background-repeat keyword; any unlisted value gives
        /// "repeat", which is also the default mode.
        /// </summary>
        internal string BackgroundImageRepeat
        {
            get
            {
                switch (backgroundImageRepeatMode.Value)
                {
                    case HtmlTextAreaBackgroundImageRepeatMode.Repeat:
                        return "repeat";
                    case HtmlTextAreaBackgroundImageRepeatMode.RepeatX:
                        return "repeat-x";
                    case HtmlTextAreaBackgroundImageRepeatMode.RepeatY:
                        return "repeat-y";
                    case HtmlTextAreaBackgroundImageRepeatMode.NoRepeat:
                        return "no-repeat";
                    default:
                        return "repeat";
                }
            }
        }

        internal HtmlTextAreaBackgroundImageRepeatMode BackgroundImageRepeatMode
        {
            get { return backgroundImageRepeatMode.Value; }
            set { backgroundImageRepeatMode.Value = value; }
        }

        /// <summary>
        /// Its order matters for cloning; see GetObjectData and the deserializing constructor.
        /// </summary>
        internal HtmlTextAreaControlCollection Controls
        {
            get
            {
                return controls;
            }
        }

        internal ManagedJavaScriptCollection CustomJavaScripts
        {
            get { return customJavaScripts; }
        }

        /// <summary>
        /// Always true for this visualization, so the bookmark checkbox is offered.
        /// </summary>
        internal override bool EnableIncludeInBookmarkCheckbox
        {
            get { return true; }
        }

        /// <summary>
        /// Stored through the base class's nullable property under the private Font name; null
        /// means no font has been chosen, and OnConfigure then fills it from preferences.
        /// </summary>
        internal FontInfo? Font
        {
            get { return GetNullableProperty((FontPropertyName)PrivatePropertyNames.Font); }
            set { SetNullableProperty((FontPropertyName)PrivatePropertyNames.Font, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs the exporting of this HtmlTextArea.
        /// </summary>
        /// <returns>The HTML representation of this HtmlTextArea.</returns>
        [ApiVersion("3.1.0")]
        [Obsolete("This method is no longer supported. Use the HtmlContent property to access the contents of the text area.")]
        public string Export()
        {
            // Sanitation stays on when the current thread has no application thread, because
            // preferences can only be read through one.
            var performHtmlSanitation = true;
            if (ApplicationThread.ApplicationThreadOfCurrentThread != null)
            {
                performHtmlSanitation = Context.GetService<PreferenceManager>().GetPreference<TextAreaPreferences>().PerformHtmlSanitation;
            }

            string html = this.GetSanitizedHtmlContent(performHtmlSanitation);

            // Each control token is replaced by that control's export HTML, in the order the
            // controls are enumerated; a control whose token is absent changes nothing.
            foreach (HtmlTextAreaControl control in Controls)
            {
                html = html.ReplaceOrdinal(control.GetToken(), control.GetHtmlForExport());
            }

            return html;
        }

        /// <summary>
        /// Double dispatch: the visitor's overload for HtmlTextArea is chosen.
        /// </summary>
        internal override void Accept(IVisualizationVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Returns the HTML content of this text area in a state ready to be displayed in an HTML document.
        /// </summary>
        /// <remarks>
        /// The returned HTML is not the same as the <see cref="HtmlContent"/> property in the following ways:
        /// <para>1) The returned HTML does not include all other settings of this <see cref="HtmlTextArea"/>, such as background color</para>
        /// <para>2) The returned HTML can be processed using HtmlSanitation, which is enabled with the <paramref name="performHtmlSanitation"/> parameter</para>
        /// <para>3) The returned HTML does not include images, but uses the key of the image to refer to it, since images are stored in a separate data structure</para>
        /// <para>4) The returned HTML does not have its links open in a new tab/window nor are interactive parts of the HTML active since the interactive parts are serialized to JavaScript code</para>
        /// </remarks>
        /// <returns>The sanitized HTML content to use in an HTML document.</returns>
        internal string GetSanitizedHtmlContent(bool performHtmlSanitation)
        {
            //It is not possible to use the property HtmlContent.Value and set that to the sanitized value
            //since this undo-able property only stores strings sent in via a setter or set in the ctor.
            string html;
            // The sanitizer's result is logged in both branches; the unsanitized branch passes
            // null so the log says sanitation was off.
            if (performHtmlSanitation)
            {
                HtmlSanitationResult result = HtmlSanitizer.SanitizeHtml(HtmlContent);
                this.LogSanitationOfHtmlContent(result);
                html = result.SanitizedHtml;
            }
            else
            {
                this.LogSanitationOfHtmlContent(null);
                html = HtmlContent;
            }

            // Null content or a null sanitizer result becomes an empty string, so callers never
            // get null.
            return html ?? string.Empty;
        }

        internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
        {
            //When the UI is not responsible for rendering HtmlTextAreas (i.e. the RenderPurpose is Export),
            //we initialize a web control in a hidden, off-screen web browser to do the rendering.
            if (renderPurpose == RenderPurpose.Export)
            {
                // Only export rendering draws here; for every other purpose this method draws
                // nothing.
                WebViewOffscreenRenderer.RenderVisualContent(this, graphics, layoutRectangle);
            }
        }

        /// <summary>
        /// Looks in the text area's own images first, then asks each control in collection order;
        /// the first non-null result wins and null means no source had the key.
        /// </summary>
        internal byte[] GetImageBytes(string key)
        {
            if (Images.TryGetImageBytes(key, out byte[] imageBytes))
            {
                return imageBytes;
            }

            //maybe a control is storing the key?
            foreach(HtmlTextAreaControl control in controls)
            {
                imageBytes = control.GetImageBytes(key);
                if (imageBytes != null)
                {
                    return imageBytes;
                }
            }

            // No image found at name.
            return null;
        }

        /// <summary>
        /// Yields only the keys of the text area's own images, never keys held by controls, even
        /// though GetImageBytes can resolve those.
        /// </summary>
        internal IEnumerable<string> GetImageKeys()
        {
            foreach (string imageKey in images.GetKeys())
            {
                yield return imageKey;
            }
        }

        internal void ModifyControl(string id, object value)
        {
            // Goes through InteractWithControl, so an unknown id is a silent no-op and a failure
            // in Modify becomes a notification instead of an exception.
            InteractWithControl(id, control => control.Modify(value));
        }

        /// <summary>
        /// Writes the default string directly, with no transaction wrapper.
        /// </summary>
        internal void ResetBackgroundColor()
        {
            backgroundColor.Value = DefaultBackgroundColor;
        }

        internal override IEnumerable<string> EnumerateClassesCore()
        {
            // "text-area" is yielded before the base class names, so it is always first.
            yield return "text-area";

            foreach (string name in base.EnumerateClassesCore())
            {
                yield return name;
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first; the property order below is independent of the
            // version checks made on load.
            base.GetObjectData(info, context);

            SerializeProperty(info, context, htmlContent);
            SerializeProperty(info, context, backgroundColor);
            SerializeProperty(info, context, backgroundImage);
            SerializeProperty(info, context, backgroundImageHorizontalPosition);
            SerializeProperty(info, context, backgroundImageVerticalPosition);
            SerializeProperty(info, context, backgroundImageRepeatMode);
            SerializeProperty(info, context, (FontPropertyName)PrivatePropertyNames.Font);
            SerializeReadOnlyProperty(info, context, PropertyNames.Images, images);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ActionLinks, actionLinks);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Controls, controls);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CustomJavaScripts, customJavaScripts);

            // Only clone serialization carries the id list; the clone's constructor reads it by
            // the same key.
            if (context.IsCloneSerialization())
            {
                // Save original order of control ids (prior to cloning) to be used to replace tokens
                // in the text area html after a clone operation.
                var originalControlIds = new List<Guid>();
                // Ids are listed in the Controls enumeration order, matching the positional
                // pairing on deserialization.
                foreach (var htmlTextArea in Controls)
                {
                    originalControlIds.Add(htmlTextArea.Id);
                }

                info.AddValue("ControlIdsBeforeClone", originalControlIds);
            }
        }

        /// <summary>
        /// A font already on the text area is kept; the preference is used only when no font has
        /// been set.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();

            if (Font != null)
            {
                return;
            }

            FontInfo preferenceFont = Context.GetService<PreferenceManager>().GetPreference<TextAreaPreferences>().FontInfo;
            // A preference font whose IsNull is true is skipped, leaving Font null.
            if (!preferenceFont.IsNull)
            {
                //only set the preference based value if the value can be used.
                Font = preferenceFont;
            }
        }

        private void InteractWithControl(string id, Action<HtmlTextAreaControl> interaction)
        {
            // The id is validated before lookup; a control that is not found is then skipped with
            // no error.
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(id), id);

            HtmlTextAreaControl control;
            if (Controls.TryGetControl(id, out control))
            {
                // Cancellation ends the interaction quietly. Any other exception is caught and
                // reported, so callers such as ModifyControl never see it.
                try
                {
                    interaction(control);
                }
                catch (ProgressCanceledException)
                {
                    // Cancel
                }
                catch (Exception ex)
                {
                    //do not include ApplicationPhase in the state of the warning because the HtmlTextArea is not active in input dialogs.
                    var message = Resources.HtmlTextAreaFailedToChangeProperty;
                    // Action controls get a message that includes their label; other controls get
                    // the generic property-change message.
                    if (control is ActionControl actionControl)
                    {
                        message = Localization.Format(Resources.HtmlTextAreaFailedToPerformAction, actionControl.Label);
                    }

                    var notificationService = Context.GetService<NotificationService>();
                    // Without a notification service, the failure is only logged as a warning with
                    // the exception.
                    if (notificationService != null)
                    {
                        notificationService.AddErrorNotification(message, ex);
                    }
                    else
                    {
                        Logger.Warn("Failed to add error notification: \"" + message + "\"", ex);
                    }
                }
            }
        }

        private void LogSanitationOfHtmlContent(HtmlSanitationResult result)
        {
            // Returns early unless Info is enabled, so the debug messages below also need Info
            // enabled to be written.
            if (!Logger.IsInfoEnabled)
            {
                return;
            }

            // A null result means sanitation was switched off by the caller.
            if (result == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(Localization.InvariantCulture, "GetSanitizedHtmlContent for text area '{0}' on page '{1}' in '{2}': HTML sanitation is turned off. Using HtmlContent as is.", this.Title, GetPageTitle(this.Context), GetAnalysisPath(this.Context));
                }
            }
            else if (!result.HasMessages)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(Localization.InvariantCulture, "GetSanitizedHtmlContent for text area '{0}' on page '{1}' in '{2}': HTML sanitation discovered no issues.", this.Title, GetPageTitle(this.Context), GetAnalysisPath(this.Context));
                }
            }
            else
            {
                // Counts the messages once and chooses singular or plural wording; for example
                // three messages produce "discovered 3 issues".
                var messageCount = result.GetMessages().Count();
                if (messageCount == 1)
                {
                    Logger.InfoFormat(Localization.InvariantCulture, "GetSanitizedHtmlContent for text area '{0}' on page '{1}' in '{2}' discovered one issue. Use 'Edit HTML' to inspect and correct this issue.", this.Title, GetPageTitle(this.Context), GetAnalysisPath(this.Context));

                }
                else
                {
                    Logger.InfoFormat(Localization.InvariantCulture, "GetSanitizedHtmlContent for text area '{0}' on page '{1}' in '{2}' discovered {3} issues. Use 'Edit HTML' to inspect and correct these issues.", this.Title, GetPageTitle(this.Context), GetAnalysisPath(this.Context), messageCount);
                }
            }
        }

        /// <summary>
        /// A text area that is not under a page gets an empty title in log messages.
        /// </summary>
        private static string GetPageTitle(INodeContext context)
        {
            Page page = context.GetAncestor<Page>();
            if (page == null)
            {
                return string.Empty;
            }
            return page.Title;
        }

        private static string GetAnalysisPath(INodeContext context)
        {
            // A null analysis path is logged as an empty string.
            return context.GetService<ApplicationThread>().AnalysisPath ?? string.Empty;
        }

        private void RemoveNonReferencedControls()
        {
            // Null content counts as empty, so every control is then unreferenced and removed.
            string html = HtmlContent ?? string.Empty;
            // Removals are collected first and applied after the loop, so the collection being
            // enumerated is not changed during enumeration.
            List<HtmlTextAreaControl> controlsToBeRemoved = new List<HtmlTextAreaControl>();
            foreach (HtmlTextAreaControl control in this.Controls)
            {
                // A control stays only while its token occurs somewhere in the content, with an
                // ordinal match.
                if (!html.ContainsOrdinal(control.GetToken()))
                {
                    // Add control to the collection of controls to be removed.
                    controlsToBeRemoved.Add(control);
                }
            }

            // Remove controls from the HtmlTextArea.Controls collection.
            foreach (HtmlTextAreaControl control in controlsToBeRemoved)
            {
                Controls.Remove(control);
            }
        }

        /// <summary>
        /// Must run after RemoveNonReferencedControls, because it keeps only links that a remaining
        /// ActionControl references.
        /// </summary>
        private void RemoveNonReferencedActionLinks()
        {
            // Created a collection of actionlinks referenced from the ActionControls.
            var updatedActionLinkCollection = new Set<ActionLink>();
            foreach (HtmlTextAreaControl control in this.Controls)
            {
                ActionControl actionControl = control as ActionControl;
                // Controls that are not action controls, or action controls with no link, add
                // nothing to the kept set.
                if (actionControl != null && actionControl.ActionLinkReference != null)
                {
                    updatedActionLinkCollection.Add(actionControl.ActionLinkReference);
                }
            }

            // Compare with the actionlinks currently in the collection and mark
            // the ones that need to be removed.
            Set<ActionLink> actionLinksToBeRemoved = new Set<ActionLink>();
            foreach (ActionLink link in this.ActionLinks)
            {
                // Null entries in the collection are left in place; only non-null links missing
                // from the kept set are marked.
                if (link != null && !updatedActionLinkCollection.Contains(link))
                {
                    actionLinksToBeRemoved.Add(link);
                }
            }

            // Remove obsolete action links.
            foreach (ActionLink actionLink in actionLinksToBeRemoved)
            {
                // Links are removed after the scan, so ActionLinks is not changed while it is
                // being enumerated.
                this.ActionLinks.Remove(actionLink);
            }
        }

        #endregion

        #region Overrides of VisualContent

        internal override IEnumerable<IConfigurableNode> GetConfigurableNodes()
        {
            // Exactly one configurable node, wrapping this text area, is offered.
            yield return new ConfigurableHtmlTextArea(this);
        }

        #endregion

        #region Types

        #region PropertyNames

        /// <summary>
        /// Property names for common HtmlTextArea properties
        /// </summary>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : Visualization.PropertyNames
        {
            /// <summary>
            /// For internal use only.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// The HTML content property name.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName HtmlContent = DocumentNode.PropertyNames.CreatePropertyName("HtmlContent");

            /// <summary>
            /// These names are internal, so only HtmlContent is part of the public property-name
            /// set.
            /// </summary>
            internal static readonly PropertyName BackgroundColor = DocumentNode.PropertyNames.CreatePropertyName("BackgroundColor");
            internal static readonly PropertyName BackgroundImage = DocumentNode.PropertyNames.CreatePropertyName("BackgroundImage");
            internal static readonly PropertyName BackgroundImageHorizontalPosition = DocumentNode.PropertyNames.CreatePropertyName("BackgroundImageHorizontalPosition");
            internal static readonly PropertyName BackgroundImageVerticalPosition = DocumentNode.PropertyNames.CreatePropertyName("BackgroundImageVerticalPosition");
            internal static readonly PropertyName BackgroundImageRepeatMode = DocumentNode.PropertyNames.CreatePropertyName("BackgroundImageRepeatMode");

            internal static readonly PropertyName Images = DocumentNode.PropertyNames.CreatePropertyName("Images");
        }

        #endregion PropertyNames

        /// <summary>
        /// Names for properties that are not exposed publicly; the constructor and serialization
        /// use them for action links, controls, scripts and the font.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName ActionLinks = CreatePropertyName("ActionLinks");
            public static readonly PropertyName Controls = CreatePropertyName("Controls");
            public static readonly PropertyName CustomJavaScripts = CreatePropertyName("CustomJavaScripts");
            /// <summary>
            /// Font is a FontPropertyName in the TextAreaText category, which is why Font,
            /// serialization and deserialization cast it back to FontPropertyName.
            /// </summary>
            public static readonly PropertyName Font = new FontPropertyName("Font", FontCategory.TextAreaText);
        }

        internal static class FontSizeConverter
        {
            #region Font size conversion methods

            /// <summary>
            /// Index i holds the point size for font size i + 1, so the scale covers sizes 1
            /// through 7.
            /// </summary>
            static readonly double[] FontSizeToPtMap = new double[] {
                7.55, 10.0, 12.0, 13.55, 18.0, 24.0, 36.0 };

            public static double FontSizeToPt(int size)
            {
                // Size is shifted to a zero-based index and clamped into the table. For example,
                // size 3 gives index 2 and 12.0 points; size 0 or less gives 7.55; size 9 gives
                // 36.0.
                int corruptedFontConvertion = Math.Max(0, Math.Min((int)size - 1, FontSizeToPtMap.Length - 1));
                return FontSizeToPtMap[corruptedFontConvertion];
            }

            public static int PtToFontSize(double pt)
            {
                // Finds the table entry nearest to pt. Because the comparison is strict, a tie
                // keeps the lower index; for example 11.0 is 1.0 away from both 10.0 and 12.0 and
                // yields size 2.
                int closestMapValueIndex = 0;
                // start from index 1 since index 0 is set as default initial closestMapValueIndex
                for (int index = 1; index < FontSizeToPtMap.Length; index++)
                {
                    if (Math.Abs(pt - FontSizeToPtMap[index]) < Math.Abs(pt - FontSizeToPtMap[closestMapValueIndex]))
                    {
                        closestMapValueIndex = index;
                    }
                }
                // Converts the zero-based index back to the 1-based size scale; for example 15.0
                // pt is nearest to 13.55 at index 3, giving size 4.
                return closestMapValueIndex + 1;
            }

            public static double PtToSupportedPt(double pt)
            {
                // Snaps any point size to the nearest value in the table; for example 15.0 gives
                // size 4 and then 13.55, and 100.0 gives 36.0.
                return FontSizeToPt(PtToFontSize(pt));
            }
            #endregion
        }

        #endregion
    }
}
