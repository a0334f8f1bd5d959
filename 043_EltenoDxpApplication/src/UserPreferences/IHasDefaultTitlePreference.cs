/*
 * Exposes a readable and writable default title string.
 */
namespace Elteno.Dxp.Application.UserPreferences
{
    internal interface IHasDefaultTitlePreference
    {
        string DefaultTitle { get; set; }
    }
}
