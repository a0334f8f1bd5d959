/*
 * Declares an empty model type with no state or behavior.
 */
namespace Elteno.Dxp.Framework.Login
{
    internal class OAuth2PromptModel
    {
    }
}
