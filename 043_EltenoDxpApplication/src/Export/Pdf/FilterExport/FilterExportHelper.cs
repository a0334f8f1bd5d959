using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.FilterExport {
    /// <summary>
    /// Helper class which is responsible for exporting the filter panel to Pdf.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class FilterExportHelper {
        /// <summary>
        /// Gets all the filter descriptions for the specified page.
        /// </summary>
        public static string GetFilterSettingsDescription(IEltenoPage page) {
            // An empty string comes back when the page has no filters or no filter panel.
            List<FilterPrintSetting> printSettings = GetFilterSettings(page);
            var result = new StringBuilder();
            if (printSettings.Count >= 1) {
                foreach (FilterPrintSetting printSetting in printSettings) {
                    result.AppendLine(printSetting.DisplayText);
                }
            }
            // The newline after the last line is trimmed, so the result never ends with a line
            // break.
            return result.ToString().Trim('\r', '\n');
        }

        /// <summary>
        /// Gets all filters for the page.
        /// 
        /// For simplicity, this method will no longer return more than 20 items due to
        /// possible explosion of internal token count. Additionally, if there are more
        /// filters than this, the last of the text items will be replaced with '...' indicating
        /// there are more filters to be viewed.
        /// </summary>
        internal static List<FilterPrintSetting> GetFilterSettings(IEltenoPage page) {
            var printSettings = new List<FilterPrintSetting>();
            if (page != null && page.FilterPanel != null) {
                var filterPanel = page.FilterPanel;
                if (filterPanel.FilteringSchemeReference != null) {
                    // Table names are shown only when more than one table group exists.
                    bool showTableHeaders = filterPanel.TableGroups.Count > 1;
                    foreach (var group in filterPanel.TableGroups) {
                        if (showTableHeaders) {
                            printSettings.Add(new FilterPrintSetting(group.FilterCollectionReference.DataTableReference.Name, true));
                        }
                        foreach (var handle in group.FilterHandles) {
                            // Only modified filters are listed.
                            if (handle.FilterReference.Modified) {
                                printSettings.Add(new FilterPrintSetting(handle.FilterReference.ToString(), false));
                            }
                        }
                        foreach (var filterGroup in group.Subgroups) {
                            foreach (var handle in filterGroup.FilterHandles) {
                                if (handle.FilterReference.Modified) {
                                    printSettings.Add(new FilterPrintSetting(handle.FilterReference.ToString(), false));
                                }
                            }
                        }

                        //The last print setting shouldn't be the table header
                        if (printSettings.Count > 0 && printSettings[printSettings.Count - 1].IsTableHeader) {
                            // A table header with no filters after it is removed, so each group
                            // either adds nothing or adds a header followed by its filters.
                            printSettings.RemoveAt(printSettings.Count - 1);
                        }

                        // This is a safeguard to prohibit massive Pdf output filesize due to printing 
                        // a lot of filters in the filter panel.
                        if (printSettings.Count > 20) break;
                    }
                }

                // The list is cut to 20 lines and the 20th line's text becomes "...". A filter
                // line still keeps its "-  " prefix, while a table header does not.
                if (printSettings.Count > 20) {
                    while (printSettings.Count > 20) {
                        printSettings.RemoveAt(printSettings.Count - 1);
                    }

                    printSettings[printSettings.Count - 1].Text = "...";
                }

                // Removing all duplicate whitespaces in the fitler text.
                foreach (var setting in printSettings) {
                    // Runs of whitespace, including newlines, become single spaces so each filter
                    // shows as one line.
                    setting.Text = Regex.Replace(setting.Text, @"\s+", " ");
                }
            }
            return printSettings;
        }
    }

    /// <summary>
    /// Represents a setting at the Filter panel, which will be used for printing purpose.
    /// It will allow the printing view to understand whether a particular line of its content is
    /// a filter or a table name (for filters from different data tables).
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FilterPrintSetting {
        /// <summary>
        /// Whether this setting is a table header.
        /// </summary>
        private readonly bool tableHeader;

        /// <summary>
        /// The filter text.
        /// </summary>
        private string text;

        /// <summary>
        /// Creates a print setting instance.
        /// </summary>
        /// <param name="text">
        /// The content text.
        /// </param>
        /// <param name="isTableHeader">
        /// Defines whether this setting is a table name or a filter.
        /// </param>
        public FilterPrintSetting(string text, bool isTableHeader) {
            this.text = text;
            tableHeader = isTableHeader;
        }

        /// <summary>
        /// Gets the text which will be printed.
        /// </summary>
        public string DisplayText {
            // Filter lines are indented with a dash and two spaces, while table names are shown as
            // they are.
            get {
                if (tableHeader) return text;
                return "-  " + text;
            }
        }

        /// <summary>
        /// Indicates whether this instance represents a table header.
        /// </summary>
        public bool IsTableHeader {
            get { return tableHeader; }
        }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        public string Text {
            get { return text; }
            set { text = value; }
        }
    }
}
