/*
 * Fixed set of help topic identifiers for the administration screens; GroupsPropertiesControl, for
 * example, picks one by its selected tab. The private constructor limits instances to the static
 * fields listed here, so topics can be compared by reference, and Value gives each topic's string
 * identifier.
 */
namespace Elteno.Dxp.Forms.Application.Administration
{
    /// <summary>
    /// Help topics
    /// </summary>
    [Internal.DoNotUseOutsideAssembly]
    sealed class HelpTopic
    {
        private readonly string value;

        private HelpTopic(string value)
        {
            this.value = value;
        }

        public string Value
        {
            get
            {
                return this.value;
            }
        }


        internal static readonly HelpTopic DxpadminIntro = new HelpTopic("6000100");
        internal static readonly HelpTopic Userstab = new HelpTopic("6100000");
        internal static readonly HelpTopic Userslicenses = new HelpTopic("6100700");
        internal static readonly HelpTopic Groupstab = new HelpTopic("6200000");
        internal static readonly HelpTopic Groupslicenses = new HelpTopic("6200700");
        internal static readonly HelpTopic Preftab = new HelpTopic("6300000");
        internal static readonly HelpTopic ImportTab = new HelpTopic("6500000");
        internal static readonly HelpTopic ExportTab = new HelpTopic("6600000");
    }
}
