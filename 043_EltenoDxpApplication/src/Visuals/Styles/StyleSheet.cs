/*
 * Defines named style themes and rendering view settings. Each theme carries style sheet text
 * built from embedded resources joined by a separator comment. When a source style folder exists
 * relative to the product path, the theme instead reads and writes its text in files there, one
 * file per separator-delimited section. Themes are built once in a static constructor and looked
 * up by exact name. ViewSettings holds raster resolution, text rendering hint, render purpose and
 * transitions, with a display default and an export factory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Internal.Utilities;

using SystemMath = System.Math;
using SystemFontStyle=System.Drawing.FontStyle;
using SystemTextAlignment=System.Drawing.StringAlignment;
using SystemColor=System.Drawing.Color;
using SystemBrush=System.Drawing.Brush;
using SystemFont=System.Drawing.Font;
using SystemPen=System.Drawing.Pen;
using SystemSize=System.Drawing.Size;

#pragma warning disable 1591
namespace Elteno.Dxp.Application.Visuals.Styles
{
    internal sealed class Theme
    {
        private readonly string styleSheetText;

        public Theme(string name, string styleSheetText, params string[] fileNames)
        {
            this.Name = name;
            this.styleSheetText = styleSheetText;

            // Looks for the source style folder three levels above the product path. FilePaths
            // stays null when that folder is missing; StyleSheetText then returns the given text,
            // and Save writes nothing.
            string path = ProductConstants.GetFullPath(System.IO.Path.Combine("..", "..", "..", "src", "Application", "Visuals", "Styles"));
            if (System.IO.Directory.Exists(path))
            {
                var paths = new List<string>();
                foreach (string fileName in fileNames)
                {
                    // File order matters: sections are joined in this order in StyleSheetText and
                    // split in this order in Save.
                    paths.Add(System.IO.Path.Combine(path, fileName));
                }
                this.FilePaths = paths.ToArray();
            }
        }

        public string[] FilePaths { get; private set; }
        public string Name { get; private set; }
        public string StyleSheetText
        {
            get
            {
                // The files are read on every access, so changes on disk appear without recreating
                // the theme.
                if (FilePaths != null)
                {
                    // Reads all text
                    var sb = new System.Text.StringBuilder();
                    bool first = true;
                    foreach (string path in FilePaths)
                    {
                        // A separator goes between files only, on its own line, so N files give N
                        // - 1 separators.
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            sb.AppendLine();
                            sb.Append(ThemeSeparator);
                            sb.AppendLine();
                        }
                        sb.Append(System.IO.File.ReadAllText(path));
                    }
                    return sb.ToString();
                }
                // Without file paths, the text passed to the constructor is returned unchanged.
                return styleSheetText;
            }
        }

        public void Save(string styleSheet)
        {
            // A null or empty sheet writes nothing, so the existing files are left as they are.
            if (FilePaths != null && !string.IsNullOrEmpty(styleSheet))
            {
                int position = 0;
                foreach (string fileName in FilePaths)
                {
                    // An ordinal search from the current position finds the end of this file's
                    // section; when no separator remains, the text from the position to the end is
                    // used.
                    int separatorIndex = styleSheet.IndexOf(ThemeSeparator, position, StringComparison.Ordinal);
                    string text;
                    if (separatorIndex > -1)
                    {
                        text = styleSheet.Substring(position, separatorIndex - position);
                        position = separatorIndex + ThemeSeparator.Length;
                    }
                    else
                    {
                        text = styleSheet.Substring(position);
                    }
                    int count = text.Length;
                    // Strips leading and trailing carriage returns and line feeds, which removes
                    // the line breaks placed around each separator; the loop ends once a pass
                    // removes nothing.
                    while (true)
                    {
                        text = text.Trim("\r\n".ToCharArray());
                        if (text.Length == count) break;
                        count = text.Length;
                    }
                    // Encoding.UTF8 makes WriteAllText put a UTF-8 byte order mark at the start of
                    // each file.
                    System.IO.File.WriteAllText(fileName, text, System.Text.Encoding.UTF8);
                }
            }
        }

        public const string ThemeSeparator = "/* ------------------------------------------------------ */";
    }

    internal static class Themes
    {
        /// <summary>
        /// Builds every theme once, on first use of the class; the named accessors and GetTheme
        /// then search this fixed list.
        /// </summary>
        static Themes()
        {
            themes = LoadBuiltInThemes();
        }

        public static Theme Classic { get { return GetTheme("Classic"); } }
        public static IEnumerable<Theme> Default { get { return themes; } }
        public static Theme Light { get { return GetTheme("Light"); } }
        public static Theme LightSfx { get { return GetTheme("LightSfx"); } }
        public static Theme Dark { get { return GetTheme("Dark"); } }
        public static Theme DarkSfx { get { return GetTheme("DarkSfx"); } }

        public static Theme GetTheme(string name)
        {
            // Matches names exactly and case-sensitively; an unknown name returns null.
            return themes.FirstOrDefault(t => t.Name.Equals(name, StringComparison.Ordinal));
        }

        private static string DecodeResource(byte[] bytes)
        {
            // Drops as many leading bytes as the UTF-8 preamble has (three) before decoding, so
            // each resource is read as if it begins with a byte order mark.
            var temp = System.Text.Encoding.UTF8.GetPreamble();
            int preambleLength = temp.Length;
            return System.Text.Encoding.UTF8.GetString(bytes, preambleLength, bytes.Length - preambleLength);
        }

        private static IList<Theme> LoadBuiltInThemes()
        {
            // Each combined sheet joins two resources with the separator on its own line, in the
            // same order as that theme's file names, so Save can split an edited sheet back into
            // those files.
            string lightCssNew = DecodeResource(StyleResources.EltenoLightTheme) + Environment.NewLine + Theme.ThemeSeparator + Environment.NewLine + DecodeResource(StyleResources.EltenoDefaultTemplate);
            string darkCssNew = DecodeResource(StyleResources.EltenoDarkTheme) + Environment.NewLine + Theme.ThemeSeparator + Environment.NewLine + DecodeResource(StyleResources.EltenoDefaultTemplate);
            string lightSfxCssNew = DecodeResource(StyleResources.EltenoDefaultTemplate) + Environment.NewLine + Theme.ThemeSeparator + Environment.NewLine + DecodeResource(StyleResources.EltenoLightThemeSfx);
            string darkSfxCssNew = DecodeResource(StyleResources.EltenoDefaultTemplate) + Environment.NewLine + Theme.ThemeSeparator + Environment.NewLine + DecodeResource(StyleResources.EltenoDarkThemeSfx);

            return new[]
            {
                new Theme("Light", lightCssNew, "EltenoLightTheme.ass", "EltenoDefaultTemplate.ass"),
                new Theme("LightSfx", lightSfxCssNew, "EltenoDefaultTemplate.ass", "EltenoLightThemeSfx.ass"),
                new Theme("Dark", darkCssNew, "EltenoDarkTheme.ass", "EltenoDefaultTemplate.ass"),
                new Theme("DarkSfx", darkSfxCssNew, "EltenoDefaultTemplate.ass", "EltenoDarkThemeSfx.ass"),
                new Theme("Classic", DecodeResource(StyleResources.StyleSheetClassic), "StyleSheetClassic.txt"),
            };
        }

        private static readonly IList<Theme> themes;
    }

    [Immutable]
    internal class ViewSettings
    {
        /// <summary>
        /// Display defaults are 96 DPI, ClearType grid-fit text and transitions on.
        /// </summary>
        public static readonly ViewSettings Default = new ViewSettings()
        {
            RasterDpi = 96,
            TextRenderingHint = Elteno.Dxp.Drawing.Enums.SfTextRenderingHint.ClearTypeGridFit,
            RenderPurpose = Components.RenderPurpose.Display,
            UseTransitions = true
        };

        /// <summary>
        /// Export settings use the caller's DPI, antialiased text and no transitions.
        /// </summary>
        public static ViewSettings CreateExportViewSettings(int rasterDpi)
        {
            return new ViewSettings()
            {
                RasterDpi = rasterDpi,
                TextRenderingHint = Elteno.Dxp.Drawing.Enums.SfTextRenderingHint.AntiAlias,
                RenderPurpose = Components.RenderPurpose.Export,
                UseTransitions = false
            };
        }

        /// <summary>
        /// The parameter defaults match Default, so new ViewSettings() has the same values as
        /// Default in every property.
        /// </summary>
        public ViewSettings(
            int rasterDpi = 96,
            Elteno.Dxp.Drawing.Enums.SfTextRenderingHint textRenderingHint = Elteno.Dxp.Drawing.Enums.SfTextRenderingHint.ClearTypeGridFit,
            bool useTransitions = true,
            Components.RenderPurpose renderPurpose = Components.RenderPurpose.Display)
        {
            RasterDpi = rasterDpi;
            TextRenderingHint = textRenderingHint;
            UseTransitions = useTransitions;
            RenderPurpose = renderPurpose;
        }

        /// <summary>
        /// Private setters fix each instance's values once construction finishes.
        /// </summary>
        public int RasterDpi { get; private set; }
        public Components.RenderPurpose RenderPurpose { get; private set; }
        public Elteno.Dxp.Drawing.Enums.SfTextRenderingHint TextRenderingHint { get; private set; }
        public bool UseTransitions { get; private set; }
    }
}
#pragma warning restore 1591
