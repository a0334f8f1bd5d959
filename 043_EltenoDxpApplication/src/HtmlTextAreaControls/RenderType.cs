/*
 * Serializable, persisted list of ten control kinds, None through Slider, numbered 0 to 9 in
 * declaration order.
 */
namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    using System;

    using Elteno.Dxp.Framework.Persistence;

    [PersistenceVersion(6, 0)]
    [Serializable]
    internal enum RenderType
    {
        None,
        Label,
        TextBox,
        MultiLineTextBox,
        ListBox,
        DropDown,
        CheckBox,
        RadioButton,
        MultiSelectListBox,
        Slider
    }
}
