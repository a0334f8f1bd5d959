/*
 * Holds one margin text slot of an export sheet as a document node with two undoable, serialized
 * properties: the text and a JSON string of style overrides. The text is either free text or one
 * of the placeholder tokens below. PredefinedText maps between tokens and enum values,
 * GetDisplayText turns tokens into localized labels, and GetPredefinedTexts lists the choices as
 * text/value bundles. CreateBox builds a styled box for a margin position, and
 * CreateSettingsBundle reads computed style from that box and merges it with the overrides.
 * SetValues writes text and overrides back in one transaction.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    /// <summary>
    /// The two stored properties are keyed by PropertyNames.Text and
    /// PropertyNames.OverriddenStyleProperties in both constructors and in GetObjectData, so adding
    /// a property means touching all three places.
    /// </summary>
    [Serializable]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityTypeAdded(33, 0)]
    internal sealed class MarginTextDecorationArea : DocumentNode
    {

        /// <summary>
        /// Placeholder tokens are stored verbatim in Text and matched by exact ordinal comparison
        /// in PredefinedText and GetDisplayText. Changing a token string makes texts stored with
        /// the old token read as PredefinedMarginTextDecoration.None.
        /// </summary>
        public const string BookmarkRepeater = "${Report.Bookmark}";

        public const string CurrentDate = "${Report.Date}";

        public const string CurrentTime = "${Report.Time}";

        public const string CurrentUser = "${Report.User}";

        public const string FilterRepeater = "${Report.Filter}";

        public const string FilterSettings = "${Report.FilterSettings}";

        public const string PageCount = "${Report.PageCount}";

        public const string PageNumber = "${Report.PageNumber}";

        public const string PageTitle = "${Report.PageTitle}";

        public const string ReportTitle = "${Report.Title}";
        /// <summary>
        /// The last token in both the PredefinedText getter's check order and the
        /// GetPredefinedTexts list.
        /// </summary>
        public const string DefaultFooter = "${Report.DefaultFooter}";
        /// <summary>
        /// Overrides are kept as serialized JSON text; every reader parses it again through
        /// OverriddenStylePropertiesBundle.
        /// </summary>
        private readonly UndoableProperty<string> overriddenStylePropertiesJson;

        private readonly UndoableProperty<string> text;

        public MarginTextDecorationArea()
        {
            // An empty default text makes PredefinedText read None, so IsEmpty depends only on the
            // overrides.
            CreateProperty(PropertyNames.Text, out this.text, string.Empty);
            // Starts as the JSON of an empty bundle, so a new instance has no style overrides.
            CreateProperty(PropertyNames.OverriddenStyleProperties, out this.overriddenStylePropertiesJson, new JsonBundle().ToJson());
        }


        /// <summary>
        /// Reads the same two property names that GetObjectData writes.
        /// </summary>
        public MarginTextDecorationArea(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Text, out this.text);
            DeserializeProperty(info, context, PropertyNames.OverriddenStyleProperties, out this.overriddenStylePropertiesJson);
        }


        /// <summary>
        /// Fills the localized resource pattern with the PageNumber and PageCount tokens. The
        /// stored text depends on that resource string, so a text saved under a different resource
        /// string no longer matches and reads as None.
        /// </summary>
        public static string PageNumberOfTotal
        {
            get
            {
                return Resources.MarginTextDecorationAreaPredefinedValuePageNumberOfTotal.Printf(PageNumber, PageCount);
            }
        }



        /// <summary>
        /// Whitespace-only text counts as empty, but only when the parsed override bundle is empty
        /// too. Each call parses the JSON.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.Text) && this.OverriddenStylePropertiesBundle.IsEmpty;
            }
        }

        public string OverriddenStylePropertiesJson
        {
            get { return overriddenStylePropertiesJson.Value; }
            set { overriddenStylePropertiesJson.Value = value; }
        }

        /// <summary>
        /// The getter compares the whole Text ordinally against each token in turn. Any other text,
        /// including empty or custom text, yields None. The setter writes the matching token, and
        /// None clears the text.
        /// </summary>
        public PredefinedMarginTextDecoration PredefinedText
        {
            get
            {
                if (PageNumberOfTotal.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.PageNumberOfTotal;
                if (PageNumber.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.PageNumber;
                if (PageTitle.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.PageTitle;
                if (CurrentDate.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.CurrentDate;
                if (CurrentTime.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.CurrentTime;
                if (CurrentUser.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.CurrentUser;
                if (BookmarkRepeater.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.BookmarkRepeater;
                if (FilterRepeater.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.FilterRepeater;
                if (ReportTitle.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.ReportTitle;
                if (FilterSettings.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.FilterSettings;
                if (DefaultFooter.EqualsOrdinal(this.Text))
                    return PredefinedMarginTextDecoration.DefaultFooter;
                return PredefinedMarginTextDecoration.None;
            }
            set
            {
                switch (value)
                {
                    case PredefinedMarginTextDecoration.None:
                        this.Text = string.Empty;
                        return;
                    case PredefinedMarginTextDecoration.CurrentDate:
                        this.Text = CurrentDate;
                        return;
                    case PredefinedMarginTextDecoration.CurrentTime:
                        this.Text = CurrentTime;
                        return;
                    case PredefinedMarginTextDecoration.CurrentUser:
                        this.Text = CurrentUser;
                        return;
                    case PredefinedMarginTextDecoration.PageNumber:
                        this.Text = PageNumber;
                        return;
                    case PredefinedMarginTextDecoration.PageNumberOfTotal:
                        // Stores the formatted PageNumberOfTotal string, not a single token, which
                        // is why the getter checks it first.
                        this.Text = PageNumberOfTotal;
                        return;
                    case PredefinedMarginTextDecoration.PageTitle:
                        this.Text = PageTitle;
                        return;
                    case PredefinedMarginTextDecoration.FilterRepeater:
                        this.Text = FilterRepeater;
                        return;
                    case PredefinedMarginTextDecoration.BookmarkRepeater:
                        this.Text = BookmarkRepeater;
                        return;
                    case PredefinedMarginTextDecoration.ReportTitle:
                        this.Text = ReportTitle;
                        return;
                    case PredefinedMarginTextDecoration.FilterSettings:
                        this.Text = FilterSettings;
                        return;
                    case PredefinedMarginTextDecoration.DefaultFooter:
                        this.Text = DefaultFooter;
                        return;
                    default:
                        // Any enum value without a case above is rejected.
                        throw new ArgumentOutOfRangeException("value", value, null);
                }
            }
        }

        public string Text
        {
            get { return text.Value; }
            // Writing null stores an empty string, so the getter never returns null.
            set { text.Value = value ?? string.Empty; }
        }

        private JsonBundle OverriddenStylePropertiesBundle
        {
            // Each access parses the stored JSON anew. Editing the returned bundle leaves the
            // stored JSON unchanged unless it is written back through
            // OverriddenStylePropertiesJson.
            get { return JsonBundle.Deserialize(OverriddenStylePropertiesJson); }
        }

        /// <summary>
        /// Maps a token to its localized label. A null or blank value becomes the empty label only
        /// when replaceEmpty is true; any other value is returned unchanged. For example, ("",
        /// true) gives the empty label, ("", false) gives "", and "Hello" gives "Hello".
        /// </summary>
        public static string GetDisplayText(string value, bool replaceEmpty)
        {
            if (PageNumber.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextPageNumber;
            }
            if (PageNumberOfTotal.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextPageNumberOfTotal;
            }
            if (PageTitle.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextPageTitle;
            }
            if (CurrentDate.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextDate;
            }
            if (CurrentTime.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextTime;
            }
            if (CurrentUser.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextUser;
            }
            if (ReportTitle.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextReportTitle;
            }
            if (BookmarkRepeater.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextBookmarkRepeater;
            }
            if (FilterRepeater.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextFilterRepeater;
            }
            if (FilterSettings.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextFilterSettings;
            }
            if (DefaultFooter.EqualsOrdinal(value))
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextDefaultFooter;
            }
            // Null counts as blank here, so with replaceEmpty false a null value is returned as
            // null.
            if (string.IsNullOrWhiteSpace(value) && replaceEmpty)
            {
                return Resources.MarginTextDecorationAreaPredefinedValueDisplayTextEmpty;
            }
            return value;
        }

        /// <summary>
        /// Builds twelve choices in a fixed order, starting with the empty text. Each item pairs
        /// "text", the label from GetDisplayText with empty replacement on, with "value", the raw
        /// token stored into Text.
        /// </summary>
        public static JsonBundle[] GetPredefinedTexts()
        {
            var list = new System.Collections.Generic.List<JsonBundle>();
            foreach (string text in new[] { string.Empty, PageNumber, PageNumberOfTotal, CurrentDate, CurrentTime, CurrentUser, ReportTitle, PageTitle, FilterSettings, BookmarkRepeater, FilterRepeater, DefaultFooter })
            {
                JsonBundle item = new JsonBundle();
                list.Add(item);
                item.Add("text", GetDisplayText(text, true));
                item.Add("value", text);
            }
            return list.ToArray();
        }

        /// <summary>
        /// With no parent box given, builds and locks a sheet content box path for this node first.
        /// The text box applies the parsed overrides, and the position only chooses its style
        /// classes. Positions without a case get no classes.
        /// </summary>
        public Box CreateBox(MarginTextDecorationPosition position, Box sheetContentBox = null)
        {
            if (sheetContentBox == null)
            {
                sheetContentBox = Box.CreatePath(ContainmentModel.ExportSheetContent, this);
                sheetContentBox.Lock();
            }
            var box = new JsonOverrideBox(ContainmentModel.TextBox, sheetContentBox, OverriddenStylePropertiesBundle, null);
            switch (position)
            {
                case MarginTextDecorationPosition.HeaderLeft:
                    box.AddClass("export-sheet-header-text-box");
                    box.AddClass("export-sheet-left-text-box");
                    break;
                case MarginTextDecorationPosition.HeaderCenter:
                    box.AddClass("export-sheet-header-text-box");
                    box.AddClass("export-sheet-center-text-box");
                    break;
                case MarginTextDecorationPosition.HeaderRight:
                    box.AddClass("export-sheet-header-text-box");
                    box.AddClass("export-sheet-right-text-box");
                    break;
                // Title and InfoArea get identical classes.
                case MarginTextDecorationPosition.Title:
                    box.AddClass("export-sheet-heading");
                    box.AddClass("export-sheet-center-text-box");
                    break;
                case MarginTextDecorationPosition.InfoArea:
                    box.AddClass("export-sheet-heading");
                    box.AddClass("export-sheet-center-text-box");
                    break;
                case MarginTextDecorationPosition.FooterLeft:
                    box.AddClass("export-sheet-footer-text-box");
                    box.AddClass("export-sheet-left-text-box");
                    break;
                case MarginTextDecorationPosition.FooterCenter:
                    box.AddClass("export-sheet-footer-text-box");
                    box.AddClass("export-sheet-center-text-box");
                    break;
                case MarginTextDecorationPosition.FooterRight:
                    box.AddClass("export-sheet-footer-text-box");
                    box.AddClass("export-sheet-right-text-box");
                    break;
            }
            return box;
        }

        /// <summary>
        /// Reports the display text without empty replacement and the raw value, then the style
        /// computed from the box for this position. The override bundle is added both as its own
        /// entry and, for border-width and border-color only, copied into the computed entry when
        /// present.
        /// </summary>
        public JsonBundle CreateSettingsBundle(MarginTextDecorationPosition position)
        {
            var result = new JsonBundle
            {
                { "displayText", GetDisplayText(Text, false) },
                { "value", Text }
            };
            // Builds a new box each call, via CreateBox with no parent.
            var jb = CreateComputedStylePropertiesBundle(position);
            var overrideBundle = OverriddenStylePropertiesBundle;

            if (overrideBundle.ContainsKey("border-width"))
            {
                jb.Add("border-width", overrideBundle["border-width"]);
            }
            if (overrideBundle.ContainsKey("border-color"))
            {
                jb.Add("border-color", overrideBundle["border-color"]);
            }
            result.Add("computedStyleProperties", jb);
            result.Add("overrideStyleProperties", overrideBundle);
            return result;
        }

        /// <summary>
        /// Both assignments run within one transaction. A missing "value" key yields null, which
        /// the Text setter stores as an empty string.
        /// </summary>
        public void SetValues(JsonBundle bundle)
        {
            Transactions.ExecuteTransaction(() =>
                                            {
                                                Text = bundle.GetString("value", null);
                                                OverriddenStylePropertiesJson = bundle.GetBundle("overrideStyleProperties").ToJson();
                                            });

        }



        /// <summary>
        /// The base data is written first, then the two properties under the names the
        /// deserializing constructor reads.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, text);
            SerializeProperty(info, context, overriddenStylePropertiesJson);
        }

        /// <summary>
        /// Creates a box for the position and asks each listed style property to emit its HTML
        /// style key and value through the add callback into one bundle. Only the font family value
        /// is passed through RemoveSansSerifFallback.
        /// </summary>
        private JsonBundle CreateComputedStylePropertiesBundle(MarginTextDecorationPosition position)
        {
            var box = CreateBox(position);
            var bundle = new JsonBundle();
            Action<string, string> add = (k, v) => bundle.Add(k, v);

            BoxPropertyNames.FontFamily.AppendHtmlStyle((k, v) =>
                                                        {
                                                            add(k, RemoveSansSerifFallback(v));
                                                        }, box.StyleSheet, box);
            BoxPropertyNames.FontSize.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.FontWeight.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.FontStyle.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.TextAlign.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.Color.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BackgroundColor.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BorderStyle.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BorderLeftWidth.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BorderTopWidth.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BorderRightWidth.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BorderBottomWidth.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BorderLeftColor.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BorderTopColor.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BorderRightColor.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.BorderBottomColor.AppendHtmlStyle(add, box.StyleSheet, box);
            BoxPropertyNames.VerticalTextAlign.AppendHtmlStyle(add, box.StyleSheet, box);
            return bundle;
        }

        /// <summary>
        /// Strips the surrounding quote and the sans-serif fallback from a quoted family list. For
        /// example, "\"Arial\",sans-serif" (18 chars) minus the 12-char suffix and the leading
        /// quote leaves Substring(1, 5), which is "Arial". Any other form is returned as is.
        /// </summary>
        internal static string RemoveSansSerifFallback(string value)
        {
            if (value.StartsWithOrdinal("\"") && value.EndsWithOrdinal("\",sans-serif"))
                return value.Substring(1, value.Length - "\",sans-serif".Length - 1);
            return value;
        }

        /// <summary>
        /// These names identify the stored properties in both constructors and in GetObjectData.
        /// </summary>
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            internal static readonly PropertyName OverriddenStyleProperties = CreatePropertyName("OverriddenStyleProperties");

            internal static readonly PropertyName Text = CreatePropertyName("Text");

            protected PropertyNames()
            {
            }
        }
    }
}
