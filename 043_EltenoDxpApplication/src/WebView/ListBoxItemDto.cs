/*
 * Turns one list box entry into the JSON bundle sent to the web view, leaving out optional keys
 * that have no value.
 */
using Elteno.Dxp.Json;
namespace Elteno.Dxp.Application.WebView
{
    internal class ListBoxItemDto
    {
        public string Text { get; set; }
        public bool IsSelected { get; set; }
        public bool IsHeader { get; set; }
        public int Level { get; set; }
        public bool? IsExpanded { get; set; }
        public bool IsSelectable { get; set; }
        public string QualifiedColumnName { get; set; }
        public bool? IsAlwaysExpanded { get; set; }
        public FilterDataDto FilterData { get; set; }
        public string Category { get; set; }
        public bool IsHierarchy { get; set; }
        public JsonBundle CreateBundle()
        {
            JsonBundle result = new JsonBundle();
            // Text is written even when null, and IsSelected goes out under the key Selected.
            result["Text"] = this.Text;
            result["Selected"] = this.IsSelected;
            result["IsHeader"] = this.IsHeader;
            result["Level"] = this.Level;
            result["IsSelectable"] = this.IsSelectable;
            // Nullable flags are added only when set, so the client sees a missing key rather than
            // null.
            if (this.IsExpanded != null)
            {
                result["IsExpanded"] = this.IsExpanded;
            }
            // QualifiedColumnName is dropped when empty as well as null, while Category is dropped
            // only when null.
            if (!string.IsNullOrEmpty(QualifiedColumnName))
            {
                result["QualifiedColumnName"] = QualifiedColumnName;
            }
            if (FilterData != null)
            {
                // Nested as its own bundle built by the filter data object.
                result["FilterData"] = FilterData.CreateBundle();
            }
            if (Category != null)
            {
                result["Category"] = Category;
            }
            if (IsAlwaysExpanded != null)
            {
                result["IsAlwaysExpanded"] = IsAlwaysExpanded;
            }
            result["IsHierarchy"] = IsHierarchy;
            return result;
        }
    }
}
