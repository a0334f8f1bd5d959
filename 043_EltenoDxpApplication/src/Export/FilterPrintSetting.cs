/*
 * Holds one line of a filter listing for print, marked as either a table header or an entry under
 * one.
 */
namespace Elteno.Dxp.Application.Export
{
    internal sealed class FilterPrintSetting
    {
        #region Variable Declarations

        private bool isTableHeader;
        private string text;
        #endregion

        #region Properties

        public string DisplayText
        {
            get
            {
                if (isTableHeader)
                {
                    return text;
                }
                // Entries show a dash and two spaces before the text. A null Text gives only that
                // prefix, because string concatenation treats null as empty.
                return "-  " + text;
            }
        }

        public bool IsTableHeader
        {
            get { return isTableHeader; }
            set { isTableHeader = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        #endregion

        #region Constructor

        public FilterPrintSetting(string text, bool isTableHeader)
        {
            this.text = text;
            this.isTableHeader = isTableHeader;
        }
        #endregion
    }
}
