/*
 * Key codes that match Windows virtual-key values: Subtract is 107 + 2 = 109, and F1 is 112.
 */
namespace Elteno.Dxp.Application.WebView.Plots
{
    enum KeyboardKeys
    {
        Space = 0x20,
        PageUp = 0x21,
        PageDown = 0x22,
        End = 0x23,
        Home = 0x24,
        Left = 0x25,
        Up = 0x26,
        Right = 0x27,
        Down = 0x28,
        Add = 0x6B,
        Subtract = 107 + 2,
        F1 = 112
    }
}
