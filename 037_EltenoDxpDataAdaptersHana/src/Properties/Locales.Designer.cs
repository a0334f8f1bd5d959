#pragma warning disable 1591

namespace Elteno.Dxp.Data.Adapters.Hana.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Locales {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Locales() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.Data.Adapters.Hana.Properties.Locales", typeof(Locales).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static string ar {
            get {
                return ResourceManager.GetString("ar", resourceCulture);
            }
        }
        internal static string ar_AE {
            get {
                return ResourceManager.GetString("ar_AE", resourceCulture);
            }
        }
        internal static string ar_BH {
            get {
                return ResourceManager.GetString("ar_BH", resourceCulture);
            }
        }
        internal static string ar_DZ {
            get {
                return ResourceManager.GetString("ar_DZ", resourceCulture);
            }
        }
        internal static string ar_EG {
            get {
                return ResourceManager.GetString("ar_EG", resourceCulture);
            }
        }
        internal static string ar_IQ {
            get {
                return ResourceManager.GetString("ar_IQ", resourceCulture);
            }
        }
        internal static string ar_JO {
            get {
                return ResourceManager.GetString("ar_JO", resourceCulture);
            }
        }
        internal static string ar_KW {
            get {
                return ResourceManager.GetString("ar_KW", resourceCulture);
            }
        }
        internal static string ar_LB {
            get {
                return ResourceManager.GetString("ar_LB", resourceCulture);
            }
        }
        internal static string ar_LY {
            get {
                return ResourceManager.GetString("ar_LY", resourceCulture);
            }
        }
        internal static string ar_MA {
            get {
                return ResourceManager.GetString("ar_MA", resourceCulture);
            }
        }
        internal static string ar_OM {
            get {
                return ResourceManager.GetString("ar_OM", resourceCulture);
            }
        }
        internal static string ar_QA {
            get {
                return ResourceManager.GetString("ar_QA", resourceCulture);
            }
        }
        internal static string ar_SA {
            get {
                return ResourceManager.GetString("ar_SA", resourceCulture);
            }
        }
        internal static string ar_SD {
            get {
                return ResourceManager.GetString("ar_SD", resourceCulture);
            }
        }
        internal static string ar_SY {
            get {
                return ResourceManager.GetString("ar_SY", resourceCulture);
            }
        }
        internal static string ar_TN {
            get {
                return ResourceManager.GetString("ar_TN", resourceCulture);
            }
        }
        internal static string ar_YE {
            get {
                return ResourceManager.GetString("ar_YE", resourceCulture);
            }
        }
        internal static string be {
            get {
                return ResourceManager.GetString("be", resourceCulture);
            }
        }
        internal static string be_BY {
            get {
                return ResourceManager.GetString("be_BY", resourceCulture);
            }
        }
        internal static string bg {
            get {
                return ResourceManager.GetString("bg", resourceCulture);
            }
        }
        internal static string bg_BG {
            get {
                return ResourceManager.GetString("bg_BG", resourceCulture);
            }
        }
        internal static string bs {
            get {
                return ResourceManager.GetString("bs", resourceCulture);
            }
        }
        internal static string bs_BA {
            get {
                return ResourceManager.GetString("bs_BA", resourceCulture);
            }
        }
        internal static string ca {
            get {
                return ResourceManager.GetString("ca", resourceCulture);
            }
        }
        internal static string ca_ES {
            get {
                return ResourceManager.GetString("ca_ES", resourceCulture);
            }
        }
        internal static string da {
            get {
                return ResourceManager.GetString("da", resourceCulture);
            }
        }
        internal static string da_DK {
            get {
                return ResourceManager.GetString("da_DK", resourceCulture);
            }
        }
        internal static string de {
            get {
                return ResourceManager.GetString("de", resourceCulture);
            }
        }
        internal static string de_CH {
            get {
                return ResourceManager.GetString("de_CH", resourceCulture);
            }
        }
        internal static string de_DE {
            get {
                return ResourceManager.GetString("de_DE", resourceCulture);
            }
        }
        internal static string de_LI {
            get {
                return ResourceManager.GetString("de_LI", resourceCulture);
            }
        }
        internal static string de_LU {
            get {
                return ResourceManager.GetString("de_LU", resourceCulture);
            }
        }
        internal static string el {
            get {
                return ResourceManager.GetString("el", resourceCulture);
            }
        }
        internal static string el_CY {
            get {
                return ResourceManager.GetString("el_CY", resourceCulture);
            }
        }
        internal static string el_GR {
            get {
                return ResourceManager.GetString("el_GR", resourceCulture);
            }
        }
        internal static string en {
            get {
                return ResourceManager.GetString("en", resourceCulture);
            }
        }
        internal static string en_AU {
            get {
                return ResourceManager.GetString("en_AU", resourceCulture);
            }
        }
        internal static string en_CA {
            get {
                return ResourceManager.GetString("en_CA", resourceCulture);
            }
        }
        internal static string en_GB {
            get {
                return ResourceManager.GetString("en_GB", resourceCulture);
            }
        }
        internal static string en_IE {
            get {
                return ResourceManager.GetString("en_IE", resourceCulture);
            }
        }
        internal static string en_IN {
            get {
                return ResourceManager.GetString("en_IN", resourceCulture);
            }
        }
        internal static string en_NZ {
            get {
                return ResourceManager.GetString("en_NZ", resourceCulture);
            }
        }
        internal static string en_SG {
            get {
                return ResourceManager.GetString("en_SG", resourceCulture);
            }
        }
        internal static string en_US {
            get {
                return ResourceManager.GetString("en_US", resourceCulture);
            }
        }
        internal static string en_ZA {
            get {
                return ResourceManager.GetString("en_ZA", resourceCulture);
            }
        }
        internal static string es {
            get {
                return ResourceManager.GetString("es", resourceCulture);
            }
        }
        internal static string es_AR {
            get {
                return ResourceManager.GetString("es_AR", resourceCulture);
            }
        }
        internal static string es_BO {
            get {
                return ResourceManager.GetString("es_BO", resourceCulture);
            }
        }
        internal static string es_CL {
            get {
                return ResourceManager.GetString("es_CL", resourceCulture);
            }
        }
        internal static string es_CO {
            get {
                return ResourceManager.GetString("es_CO", resourceCulture);
            }
        }
        internal static string es_CR {
            get {
                return ResourceManager.GetString("es_CR", resourceCulture);
            }
        }
        internal static string es_DO {
            get {
                return ResourceManager.GetString("es_DO", resourceCulture);
            }
        }
        internal static string es_EC {
            get {
                return ResourceManager.GetString("es_EC", resourceCulture);
            }
        }
        internal static string es_ES {
            get {
                return ResourceManager.GetString("es_ES", resourceCulture);
            }
        }
        internal static string es_GT {
            get {
                return ResourceManager.GetString("es_GT", resourceCulture);
            }
        }
        internal static string es_HN {
            get {
                return ResourceManager.GetString("es_HN", resourceCulture);
            }
        }
        internal static string es_MX {
            get {
                return ResourceManager.GetString("es_MX", resourceCulture);
            }
        }
        internal static string es_NI {
            get {
                return ResourceManager.GetString("es_NI", resourceCulture);
            }
        }
        internal static string es_PA {
            get {
                return ResourceManager.GetString("es_PA", resourceCulture);
            }
        }
        internal static string es_PE {
            get {
                return ResourceManager.GetString("es_PE", resourceCulture);
            }
        }
        internal static string es_PR {
            get {
                return ResourceManager.GetString("es_PR", resourceCulture);
            }
        }
        internal static string es_PY {
            get {
                return ResourceManager.GetString("es_PY", resourceCulture);
            }
        }
        internal static string es_SV {
            get {
                return ResourceManager.GetString("es_SV", resourceCulture);
            }
        }
        internal static string es_US {
            get {
                return ResourceManager.GetString("es_US", resourceCulture);
            }
        }
        internal static string es_UY {
            get {
                return ResourceManager.GetString("es_UY", resourceCulture);
            }
        }
        internal static string es_VE {
            get {
                return ResourceManager.GetString("es_VE", resourceCulture);
            }
        }
        internal static string et {
            get {
                return ResourceManager.GetString("et", resourceCulture);
            }
        }
        internal static string et_EE {
            get {
                return ResourceManager.GetString("et_EE", resourceCulture);
            }
        }
        internal static string fi {
            get {
                return ResourceManager.GetString("fi", resourceCulture);
            }
        }
        internal static string fi_FI {
            get {
                return ResourceManager.GetString("fi_FI", resourceCulture);
            }
        }
        internal static string fr {
            get {
                return ResourceManager.GetString("fr", resourceCulture);
            }
        }
        internal static string fr_BE {
            get {
                return ResourceManager.GetString("fr_BE", resourceCulture);
            }
        }
        internal static string fr_CA {
            get {
                return ResourceManager.GetString("fr_CA", resourceCulture);
            }
        }
        internal static string fr_CH {
            get {
                return ResourceManager.GetString("fr_CH", resourceCulture);
            }
        }
        internal static string fr_FR {
            get {
                return ResourceManager.GetString("fr_FR", resourceCulture);
            }
        }
        internal static string fr_LU {
            get {
                return ResourceManager.GetString("fr_LU", resourceCulture);
            }
        }
        internal static string ga {
            get {
                return ResourceManager.GetString("ga", resourceCulture);
            }
        }
        internal static string ga_IE {
            get {
                return ResourceManager.GetString("ga_IE", resourceCulture);
            }
        }
        internal static string he {
            get {
                return ResourceManager.GetString("he", resourceCulture);
            }
        }
        internal static string he_IL {
            get {
                return ResourceManager.GetString("he_IL", resourceCulture);
            }
        }
        internal static string hi {
            get {
                return ResourceManager.GetString("hi", resourceCulture);
            }
        }
        internal static string hi_IN {
            get {
                return ResourceManager.GetString("hi_IN", resourceCulture);
            }
        }
        internal static string hr {
            get {
                return ResourceManager.GetString("hr", resourceCulture);
            }
        }
        internal static string hr_HR {
            get {
                return ResourceManager.GetString("hr_HR", resourceCulture);
            }
        }
        internal static string hu {
            get {
                return ResourceManager.GetString("hu", resourceCulture);
            }
        }
        internal static string hu_HU {
            get {
                return ResourceManager.GetString("hu_HU", resourceCulture);
            }
        }
        internal static string id {
            get {
                return ResourceManager.GetString("id", resourceCulture);
            }
        }
        internal static string id_ID {
            get {
                return ResourceManager.GetString("id_ID", resourceCulture);
            }
        }
        internal static string is_ {
            get {
                return ResourceManager.GetString("is_", resourceCulture);
            }
        }
        internal static string is_IS {
            get {
                return ResourceManager.GetString("is_IS", resourceCulture);
            }
        }
        internal static string it {
            get {
                return ResourceManager.GetString("it", resourceCulture);
            }
        }
        internal static string it_CH {
            get {
                return ResourceManager.GetString("it_CH", resourceCulture);
            }
        }
        internal static string it_IT {
            get {
                return ResourceManager.GetString("it_IT", resourceCulture);
            }
        }
        internal static string ja {
            get {
                return ResourceManager.GetString("ja", resourceCulture);
            }
        }
        internal static string ja_JP {
            get {
                return ResourceManager.GetString("ja_JP", resourceCulture);
            }
        }
        internal static string ko {
            get {
                return ResourceManager.GetString("ko", resourceCulture);
            }
        }
        internal static string ko_KR {
            get {
                return ResourceManager.GetString("ko_KR", resourceCulture);
            }
        }
        internal static string lt {
            get {
                return ResourceManager.GetString("lt", resourceCulture);
            }
        }
        internal static string lt_LT {
            get {
                return ResourceManager.GetString("lt_LT", resourceCulture);
            }
        }
        internal static string lv {
            get {
                return ResourceManager.GetString("lv", resourceCulture);
            }
        }
        internal static string lv_LV {
            get {
                return ResourceManager.GetString("lv_LV", resourceCulture);
            }
        }
        internal static string mk {
            get {
                return ResourceManager.GetString("mk", resourceCulture);
            }
        }
        internal static string mk_MK {
            get {
                return ResourceManager.GetString("mk_MK", resourceCulture);
            }
        }
        internal static string mt {
            get {
                return ResourceManager.GetString("mt", resourceCulture);
            }
        }
        internal static string mt_MT {
            get {
                return ResourceManager.GetString("mt_MT", resourceCulture);
            }
        }
        internal static string nb {
            get {
                return ResourceManager.GetString("nb", resourceCulture);
            }
        }
        internal static string nb_NO {
            get {
                return ResourceManager.GetString("nb_NO", resourceCulture);
            }
        }
        internal static string nl {
            get {
                return ResourceManager.GetString("nl", resourceCulture);
            }
        }
        internal static string nl_BE {
            get {
                return ResourceManager.GetString("nl_BE", resourceCulture);
            }
        }
        internal static string nl_NL {
            get {
                return ResourceManager.GetString("nl_NL", resourceCulture);
            }
        }
        internal static string nn {
            get {
                return ResourceManager.GetString("nn", resourceCulture);
            }
        }
        internal static string nn_NO {
            get {
                return ResourceManager.GetString("nn_NO", resourceCulture);
            }
        }
        internal static string pl {
            get {
                return ResourceManager.GetString("pl", resourceCulture);
            }
        }
        internal static string pl_PL {
            get {
                return ResourceManager.GetString("pl_PL", resourceCulture);
            }
        }
        internal static string pt {
            get {
                return ResourceManager.GetString("pt", resourceCulture);
            }
        }
        internal static string pt_BR {
            get {
                return ResourceManager.GetString("pt_BR", resourceCulture);
            }
        }
        internal static string pt_PT {
            get {
                return ResourceManager.GetString("pt_PT", resourceCulture);
            }
        }
        internal static string ro {
            get {
                return ResourceManager.GetString("ro", resourceCulture);
            }
        }
        internal static string ro_MD {
            get {
                return ResourceManager.GetString("ro_MD", resourceCulture);
            }
        }
        internal static string ro_RO {
            get {
                return ResourceManager.GetString("ro_RO", resourceCulture);
            }
        }
        internal static string ru {
            get {
                return ResourceManager.GetString("ru", resourceCulture);
            }
        }
        internal static string ru_RU {
            get {
                return ResourceManager.GetString("ru_RU", resourceCulture);
            }
        }
        internal static string sk {
            get {
                return ResourceManager.GetString("sk", resourceCulture);
            }
        }
        internal static string sk_SK {
            get {
                return ResourceManager.GetString("sk_SK", resourceCulture);
            }
        }
        internal static string sl {
            get {
                return ResourceManager.GetString("sl", resourceCulture);
            }
        }
        internal static string sl_SI {
            get {
                return ResourceManager.GetString("sl_SI", resourceCulture);
            }
        }
        internal static string sq {
            get {
                return ResourceManager.GetString("sq", resourceCulture);
            }
        }
        internal static string sq_AL {
            get {
                return ResourceManager.GetString("sq_AL", resourceCulture);
            }
        }
        internal static string sr {
            get {
                return ResourceManager.GetString("sr", resourceCulture);
            }
        }
        internal static string sr_Cyrl {
            get {
                return ResourceManager.GetString("sr_Cyrl", resourceCulture);
            }
        }
        internal static string sr_Cyrl_BA {
            get {
                return ResourceManager.GetString("sr_Cyrl_BA", resourceCulture);
            }
        }
        internal static string sr_Cyrl_ME {
            get {
                return ResourceManager.GetString("sr_Cyrl_ME", resourceCulture);
            }
        }
        internal static string sr_Cyrl_RS {
            get {
                return ResourceManager.GetString("sr_Cyrl_RS", resourceCulture);
            }
        }
        internal static string sr_Latn {
            get {
                return ResourceManager.GetString("sr_Latn", resourceCulture);
            }
        }
        internal static string sr_Latn_BA {
            get {
                return ResourceManager.GetString("sr_Latn_BA", resourceCulture);
            }
        }
        internal static string sr_Latn_ME {
            get {
                return ResourceManager.GetString("sr_Latn_ME", resourceCulture);
            }
        }
        internal static string sr_Latn_RS {
            get {
                return ResourceManager.GetString("sr_Latn_RS", resourceCulture);
            }
        }
        internal static string sv {
            get {
                return ResourceManager.GetString("sv", resourceCulture);
            }
        }
        internal static string sv_FI {
            get {
                return ResourceManager.GetString("sv_FI", resourceCulture);
            }
        }
        internal static string sv_SE {
            get {
                return ResourceManager.GetString("sv_SE", resourceCulture);
            }
        }
        internal static string th {
            get {
                return ResourceManager.GetString("th", resourceCulture);
            }
        }
        internal static string th_TH {
            get {
                return ResourceManager.GetString("th_TH", resourceCulture);
            }
        }
        internal static string tr {
            get {
                return ResourceManager.GetString("tr", resourceCulture);
            }
        }
        internal static string tr_TR {
            get {
                return ResourceManager.GetString("tr_TR", resourceCulture);
            }
        }
        internal static string uk {
            get {
                return ResourceManager.GetString("uk", resourceCulture);
            }
        }
        internal static string uk_UA {
            get {
                return ResourceManager.GetString("uk_UA", resourceCulture);
            }
        }
        internal static string vi {
            get {
                return ResourceManager.GetString("vi", resourceCulture);
            }
        }
        internal static string vi_VN {
            get {
                return ResourceManager.GetString("vi_VN", resourceCulture);
            }
        }
        internal static string zh {
            get {
                return ResourceManager.GetString("zh", resourceCulture);
            }
        }
        internal static string zh_Hans {
            get {
                return ResourceManager.GetString("zh_Hans", resourceCulture);
            }
        }
        internal static string zh_Hans_CN {
            get {
                return ResourceManager.GetString("zh_Hans_CN", resourceCulture);
            }
        }
        internal static string zh_Hans_HK {
            get {
                return ResourceManager.GetString("zh_Hans_HK", resourceCulture);
            }
        }
        internal static string zh_Hans_MO {
            get {
                return ResourceManager.GetString("zh_Hans_MO", resourceCulture);
            }
        }
        internal static string zh_Hans_SG {
            get {
                return ResourceManager.GetString("zh_Hans_SG", resourceCulture);
            }
        }
        internal static string zh_Hant {
            get {
                return ResourceManager.GetString("zh_Hant", resourceCulture);
            }
        }
        internal static string zh_Hant_HK {
            get {
                return ResourceManager.GetString("zh_Hant_HK", resourceCulture);
            }
        }
        internal static string zh_Hant_MO {
            get {
                return ResourceManager.GetString("zh_Hant_MO", resourceCulture);
            }
        }
        internal static string zh_Hant_TW {
            get {
                return ResourceManager.GetString("zh_Hant_TW", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
