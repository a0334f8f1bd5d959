/*
 * Implements a clickable text area control that performs a single action: it runs a script,
 * applies an action link, executes a data function, or exports a prepared report. The settings are
 * undoable properties. The public constructor creates them, GetObjectData writes them, and the
 * deserialization constructor reads them back, with version checks supplying empty properties that
 * older saves lack. The stored view mode name is matched against the ActionControlViewMode
 * instances, and that match decides whether RenderCore emits a button, a link or an image.
 * HasErrors feeds both RenderCore and Initialize, so a misconfigured control renders disabled or
 * marked and gets no click script.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;

#pragma warning disable CS1591

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    /// <summary>
    /// Persistence version 33 is the version checked below. The compatibility attribute records
    /// that ReportReference first appears at that version.
    /// </summary>
    [Serializable]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityFieldAdded(33, 0, "ReportReference", typeof(PreparedExportReport))]
    internal sealed class ActionControl : HtmlTextAreaControl
    {
        /// <summary>
        /// One of the four action sources. ModifyCore and HasErrors each decide which one applies
        /// by checking them in a fixed order.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<ActionLink> actionLinkReference;
        private readonly UndoableCrossReferenceProperty<DataFunction> dataFunctionReference;
        private readonly UndoableProperty<ImmutableEmbeddedResource> image;
        private readonly UndoableProperty<string> label;
        private readonly UndoableCrossReferenceProperty<PreparedExportReport> reportReference;
        private readonly UndoableProperty<ManagedScript> scriptApplication;
        /// <summary>
        /// Stores only the mode's Name string. The ViewMode getter maps it back to an instance, and
        /// an empty or unknown name yields null.
        /// </summary>
        private readonly UndoableProperty<string> viewMode;

        public ActionControl()
        {
            // Label and ViewMode start as empty strings. The reference, script and image
            // properties are created without a default value.
            this.CreateProperty(PropertyNames.Label, out this.label, string.Empty);
            this.CreateProperty(PropertyNames.ViewMode, out this.viewMode, string.Empty);
            this.CreateProperty(PropertyNames.ActionLinkReference, out this.actionLinkReference);
            this.CreateProperty(PropertyNames.ScriptApplication, out this.scriptApplication);
            this.CreateProperty(PropertyNames.DataFunctionReference, out this.dataFunctionReference);
            this.CreateProperty(PropertyNames.Image, out this.image);
            this.CreateProperty(PropertyNames.ReportReference, out this.reportReference);
        }

        /// <summary>
        /// The first five properties are always present in a save. Image and ReportReference are
        /// read only when the persisted version is new enough.
        /// </summary>
        private ActionControl(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.DeserializeProperty(info, context, PropertyNames.Label, out this.label);
            this.DeserializeProperty(info, context, PropertyNames.ViewMode, out this.viewMode);
            this.DeserializeProperty(info, context, PropertyNames.ActionLinkReference, out this.actionLinkReference);
            this.DeserializeProperty(info, context, PropertyNames.ScriptApplication, out this.scriptApplication);
            this.DeserializeProperty(info, context, PropertyNames.DataFunctionReference, out this.dataFunctionReference);

            PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof (ActionControl));
            // A save below major version 8 has no Image entry, so an empty property is created
            // instead. For example, a version 7 document loads with no image.
            if (persistedVersion.MajorVersion < 8)
            {
                this.CreateProperty(PropertyNames.Image, out this.image);
            }
            else
            {
                this.DeserializeProperty(info, context, PropertyNames.Image, out this.image);
            }

            // A save below major version 33 has no ReportReference entry, matching GetObjectData,
            // which writes it only for version 33 and up.
            if (persistedVersion.MajorVersion < 33)
            {
                this.CreateProperty(PropertyNames.ReportReference, out this.reportReference);
            }
            else
            {
                this.DeserializeProperty(info, context, PropertyNames.ReportReference, out this.reportReference);
            }
        }

        public ActionLink ActionLinkReference
        {
            get { return this.actionLinkReference.Value; }
            set { this.actionLinkReference.Value = value; }
        }

        /// <summary>
        /// Button allows color, font, width and height. Link allows color and font. Image allows
        /// width and height. A null view mode allows nothing. Reference comparison works because
        /// each mode is a single static instance.
        /// </summary>
        public override CapabilitesFlags Capabilites
        {
            get
            {
                CapabilitesFlags returnValue = CapabilitesFlags.None;

                if (this.ViewMode == ActionControlViewMode.Button)
                {
                    returnValue |= CapabilitesFlags.MutableColor;
                    returnValue |= CapabilitesFlags.MutableFont;
                    returnValue |= CapabilitesFlags.MutableWidth;
                    returnValue |= CapabilitesFlags.MutableHeight;
                }
                else if (this.ViewMode == ActionControlViewMode.Link)
                {
                    returnValue |= CapabilitesFlags.MutableColor;
                    returnValue |= CapabilitesFlags.MutableFont;
                }
                else if (this.ViewMode == ActionControlViewMode.Image)
                {
                    returnValue |= CapabilitesFlags.MutableWidth;
                    returnValue |= CapabilitesFlags.MutableHeight;
                }

                return returnValue;
            }
        }

        public DataFunction DataFunctionReference
        {
            get { return this.dataFunctionReference.Value; }
            set { this.dataFunctionReference.Value = value; }
        }

        /// <summary>
        /// Returns false as soon as any action of the linked ActionLink lacks a registered view. It
        /// returns true when there is no link or the link has no actions.
        /// </summary>
        public override bool EnableEditMode
        {
            get
            {
                if (this.ActionLinkReference != null)
                {
                    foreach (DocumentOperation action in this.ActionLinkReference.Actions)
                    {
                        if (!action.HasRegistredView)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public SfImage Image
        {
            get
            {
                // Returns null when no image is stored. Otherwise the resource is decoded again on
                // every read, giving a new image each time.
                if (this.image.Value == null)
                {
                    return null;
                }

                using (var stream = this.image.Value.OpenRead())
                {
                    return SfImage.FromStreamSafe(stream);
                }
            }
            set
            {
                // A null value is rejected, so the image cannot be cleared through this setter.
                // The image is stored re-encoded as PNG bytes.
                Robustness.ValidateArgumentNotNull("value", value);
                this.image.Value = new ImmutableEmbeddedResource("Action Control Image", value.ToMemoryStream(SfImageFormat.Png));
            }
        }

        public string Label
        {
            get { return this.label.Value; }
            set { this.label.Value = value; }
        }

        public PreparedExportReport ReportReference
        {
            get { return this.reportReference.Value; }
            set { this.reportReference.Value = value; }
        }

        public ManagedScript ScriptApplication
        {
            get { return this.scriptApplication.Value; }
            set { this.scriptApplication.Value = value; }
        }

        public ActionControlViewMode ViewMode
        {
            get
            {
                // Scans the three modes in GetViewModes order and returns the first whose Name
                // equals the stored string.
                foreach (ActionControlViewMode mode in ActionControlViewMode.GetViewModes())
                {
                    if (mode.Name == this.viewMode.Value)
                    {
                        return mode;
                    }
                }
                return null;
            }
            set
            {
                // The value must not be null because its Name is read here. The color resets to
                // the fixed default only when the mode actually changes, so setting the same mode
                // keeps a custom color.
                if (this.viewMode.Value != value.Name)
                {
                    this.Color = ColorTranslator.FromHtml("#26a2ed");
                }

                this.viewMode.Value = value.Name;
            }
        }

        /// <summary>
        /// Returns false because ModifyCore opens its own transactions for the action link and data
        /// function cases. The script and export cases run outside a transaction.
        /// </summary>
        public override bool WrapModifyInTransaction => false;

#region Methods

        /// <summary>
        /// With no view mode, the base text is used. For example, display name "Button" and label
        /// "Run" give "Button: Run", and an empty label gives just "Button".
        /// </summary>
        public override string GetEditModeText()
        {
            if (this.ViewMode == null)
            {
                return base.GetEditModeText();
            }

            var builder = new StringBuilder();
            builder.AppendFormat(CultureInfo.InvariantCulture, this.ViewMode.DisplayName);

            if (!string.IsNullOrEmpty(this.Label))
            {
                builder.Append(": ");
                builder.Append(this.Label);
            }

            return builder.ToString();
        }

        public override void Initialize(StringBuilder scriptBuilder, HtmlRenderContext context)
        {
            base.Initialize(scriptBuilder, context);

            string localizedErrorMessage;
            // When there are errors, no click script is emitted. Only the base initialization
            // runs, so a disabled control does not respond to clicks.
            if (this.HasErrors(out localizedErrorMessage))
            {
                return;
            }

            // Scripts are wired only for Display rendering, so edit-time renderings stay inert.
            if (context.RenderPurpose != RenderPurpose.Display)
            {
                return;
            }

            // Binds a click on the element whose id is FormattedId to
            // Elteno.WebView.modifyControl, passing that id and a null value.
            scriptBuilder.AppendFormat("$(\"#{0}\").click(function() {{ Elteno.WebView.modifyControl(\"{0}\", null); }});", this.FormattedId);

            if (this.ViewMode == ActionControlViewMode.Button)
            {
                scriptBuilder.AppendFormat("Elteno.HtmlTextArea.initActionControlButton(\"{0}\");", this.FormattedId);
            }
        }

        /// <summary>
        /// Returns bytes only when the key equals "&lt;FormattedId&gt;.png", which is the same name
        /// RenderCore passes to ImageUrlGenerator. Any other key, or no stored image, returns null.
        /// </summary>
        protected override byte[] GetImageBytesCore(string key)
        {
            if (this.image.Value != null)
            {
                if (this.GetImageFileName() == key)
                {
                    using (var stream = new ChunkedMemoryStream())
                    {
                        this.image.Value.WriteToStream(stream);
                        return stream.ToArray();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a composite trigger covering the inputs that HasErrors and rendering read: the
        /// action link and its IsBroken flag, the script and its own trigger, the image, and the
        /// report and its Issues.
        /// </summary>
        protected override Trigger GetInitializationTriggerCore()
        {
            Trigger actionLinkReferenceTrigger = Trigger.CreateMutablePropertyTrigger<ActionLink>(
                this,
                PropertyNames.ActionLinkReference,
                ActionLink.PropertyNames.IsBroken);

            Trigger scriptApplicationTrigger = Trigger.CreateMutablePropertyTrigger<ManagedScript>(
                this,
                PropertyNames.ScriptApplication,
                script => script.GetTrigger());

            Trigger imageTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.Image);

            Trigger reportReferenceTrigger = Trigger.CreateMutablePropertyTrigger<PreparedExportReport>(this, PropertyNames.ReportReference, PreparedExportReport.PropertyNames.Issues);

            return Trigger.CreateCompositeTrigger(base.GetInitializationTriggerCore(),
                actionLinkReferenceTrigger,
                scriptApplicationTrigger,
                imageTrigger,
                reportReferenceTrigger
                );
        }

        /// <summary>
        /// Writes the properties in the same order the deserialization constructor reads them.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            this.SerializeProperty(info, context, this.label);
            this.SerializeProperty(info, context, this.viewMode);
            this.SerializeProperty(info, context, this.actionLinkReference);
            this.SerializeProperty(info, context, this.scriptApplication);
            this.SerializeProperty(info, context, this.dataFunctionReference);
            this.SerializeProperty(info, context, this.image);

            // When saving for a version below 33, ReportReference is left out, so older readers
            // never see the field.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(33, 0))
            {
                this.SerializeProperty(info, context, this.reportReference);
            }
        }

        /// <summary>
        /// Only the first configured source runs, checked in this order: script, action link, data
        /// function, report. For example, if both a script and an action link are set, only the
        /// script executes.
        /// </summary>
        protected override void ModifyCore(object value)
        {
            if (this.ScriptApplication != null)
            {
                this.ScriptApplication.Execute();
            }
            else if (this.ActionLinkReference != null)
            {
                this.Transactions.ExecuteTransaction(() => this.ActionLinkReference.Apply());
            }
            else if (this.DataFunctionReference != null)
            {
                var applicationThread = Context.GetService<ApplicationThread>();
                var logManager = Context.GetService<ServerLoggerManager>();
                // Tags the data function run with the "Action control" source, plus the session
                // and analysis instance ids taken from the application thread service.
                var logContext = new DataFunctionActionLogContext(logManager, "Action control", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
                this.Transactions.ExecuteTransaction(() => this.DataFunctionReference.Execute(logContext));
            }
            else if (this.ReportReference != null)
            {
                var exporter = Context.GetService<IReportExporter>();
                // When no IReportExporter service is registered, the click does nothing.
                if (exporter != null)
                {
                    exporter.ExecuteExportTool(this.ReportReference);
                }
            }
        }

        /// <summary>
        /// The output depends on the view mode. A null mode falls through every branch and returns
        /// an empty string.
        /// </summary>
        protected override string RenderCore(HtmlRenderContext context)
        {
            string localizedErrorMessage;
            bool hasErrors = this.HasErrors(out localizedErrorMessage);
            StringBuilder html = new StringBuilder();
            if (this.ViewMode == ActionControlViewMode.Button)
            {
                html.AppendFormat("<input id=\"{0}\" type=\"button\"", this.FormattedId);

                // Outside Display rendering, all four corner radii are forced to zero.
                string edit = context.RenderPurpose != RenderPurpose.Display ? "border-top-left-radius:0; border-top-right-radius:0; border-bottom-left-radius:0; border-bottom-right-radius:0;" : string.Empty;

                // Opens the style attribute. The optional size rules are appended inside it, and
                // the attribute is closed at the quote below.
                html.AppendFormat(" style=\"{0}{1}", this.CssStyle, edit);

                if (this.HasSizeSet)
                {
                    // For example, a size of 120x30 appends " width: 120px; height: 30px;" and
                    // removes horizontal padding.
                    html.AppendFormat(" width: {0}px; height: {1}px; padding-left: 0; padding-right: 0;", this.Size.Width, this.Size.Height);
                }

                html.Append('"');

                // Builds the CSS class list for the button: "action" and "action-button", plus the
                // "disabled" pseudo class when errors exist.
                Visuals.Styles.Box box = Visuals.Styles.Box.CreatePath(ContainmentModel.Control, this);
                box.AddClasses(new[] { "action", "action-button" });

                if (hasErrors)
                {
                    // The error message is attribute-encoded and does double duty: it disables the
                    // button and becomes its tooltip.
                    html.AppendFormat(" disabled=\"true\" title=\"{0}\"", HttpUtility.HtmlAttributeEncode(localizedErrorMessage));
                    box.AddPseudoClass("disabled");
                }

                html.AppendFormat(" value=\"{0}\"", HttpUtility.HtmlAttributeEncode(this.Label));
                html.AppendFormat(" class=\"{0}\"", box.GetHtmlCssClassesString());
                html.Append('>');
            }
            else if (this.ViewMode == ActionControlViewMode.Link)
            {
                // Errors win over render purpose and produce a red, struck-through span. In
                // Display rendering without errors, an anchor with a no-op href lets the click
                // script from Initialize act. Otherwise a plain span is emitted.
                if (hasErrors)
                {
                    html.AppendFormat(
                        "<span id=\"{0}\" title=\"{1}\" style=\"color:red; text-decoration: underline line-through;\">{2}</span>",
                        this.FormattedId,
                        HttpUtility.HtmlAttributeEncode(localizedErrorMessage),
                        HttpUtility.HtmlEncode(this.Label));
                }
                else if (context.RenderPurpose == RenderPurpose.Display)
                {
                    html.AppendFormat(
                        "<a id=\"{0}\" href=\"javascript:void(0);\" style=\"{1}\">{2}</a>",
                        this.FormattedId,
                        this.CssStyle,
                        HttpUtility.HtmlEncode(this.Label));
                }
                else
                {
                    html.AppendFormat(
                        "<span id=\"{0}\" style=\"{1}\">{2}</span>",
                        this.FormattedId,
                        this.CssStyle,
                        HttpUtility.HtmlEncode(this.Label));
                }
            }
            else if (this.ViewMode == ActionControlViewMode.Image)
            {
                Visuals.Styles.Box box = Visuals.Styles.Box.CreatePath(ContainmentModel.Control, this);
                box.AddClasses(new[] { "action", "action-image" });

                // The hover text is the label, or the error message when errors exist. It fills
                // both alt and title.
                var hoverText = this.Label;
                if (hasErrors)
                {
                    hoverText = localizedErrorMessage;
                    box.AddPseudoClass("disabled");
                }

                // The src comes from context.ImageUrlGenerator using the same file name that
                // GetImageBytesCore answers to.
                html.AppendFormat("<img id=\"{0}\" src=\"{1}\" alt=\"{2}\" title=\"{2}\" style=\"border: 0; cursor: pointer;",
                    this.FormattedId,
                    context.ImageUrlGenerator(this.GetImageFileName()),
                    HttpUtility.HtmlEncode(hoverText));

                if (this.HasSizeSet)
                {
                    html.AppendFormat(" width: {0}px; height: {1}px;", this.Size.Width, this.Size.Height);
                }

                html.Append('"');
                html.AppendFormat(" class=\"{0}\"", box.GetHtmlCssClassesString());
                html.Append("/>");
            }
            return html.ToString();
        }

        private string GetImageFileName()
        {
            // For example, a FormattedId of "ctl5" gives "ctl5.png".
            return Localization.FormatInvariant("{0}.png", this.FormattedId);
        }

        /// <summary>
        /// These are the names used for property creation, serialization and triggers. The
        /// protected constructor on an abstract class leaves only the static fields usable.
        /// </summary>
        public abstract class PropertyNames : HtmlTextAreaControl.PropertyNames
        {
            protected PropertyNames()
            {
            }

            public static readonly PropertyName ActionLinkReference = CreatePropertyName("ActionLinkReference");

            public static readonly PropertyName DataFunctionReference = CreatePropertyName("DataFunctionReference");

            public static readonly PropertyName Image = CreatePropertyName("Image");

            public static readonly PropertyName Label = CreatePropertyName("Label");

            public static readonly PropertyName ReportReference = CreatePropertyName("ReportReference");

            public static readonly PropertyName ScriptApplication = CreatePropertyName("ScriptApplication");

            public static readonly PropertyName ViewMode = CreatePropertyName("ViewMode");
        }

        /// <summary>
        /// Checks the sources in this order: action link, data function, script, report. Only the
        /// first non-null source is examined.
        /// </summary>
        private bool HasErrors(out string localizedErrorMessage)
        {
            localizedErrorMessage = null;

            if (this.ActionLinkReference != null)
            {
                // A link that exists but is broken is an error with the broken-link message. A
                // working link is fine.
                if (this.ActionLinkReference.IsBroken)
                {
                    localizedErrorMessage = Properties.Resources.ActionControlBrokenLink;
                    return true;
                }

                return false;
            }
            else if (this.DataFunctionReference != null)
            {
                // A data function source never counts as an error here.
                return false;
            }
            else if (this.ScriptApplication != null)
            {
                bool hasScriptErrors = this.ScriptApplication.HasErrors(out localizedErrorMessage);
                if (hasScriptErrors)
                {
                    // Script errors get a resource prefix in front of the script's own message.
                    localizedErrorMessage = Properties.Resources.ActionControlControlUsesScript + localizedErrorMessage;
                }
                
                return hasScriptErrors;
            }
            else if (ReportReference is PreparedExportReport preparedExportReport)
            {
                if (preparedExportReport.Issues.Count > 0)
                {
                    // Issue descriptions are joined one per line. For example, two issues give a
                    // two-line message.
                    localizedErrorMessage = string.Join(Environment.NewLine, preparedExportReport.Issues.Select(i => i.Description));
                    return true;
                }

                return false;
            }

            // Reached when no source is set, so a freshly created control reports the
            // not-configured error.
            localizedErrorMessage = Properties.Resources.ActionControlNotConfigured;
            return true;
        }

#endregion Methods
    }
}
