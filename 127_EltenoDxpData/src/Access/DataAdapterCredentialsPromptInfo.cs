/*
 * Carries the contents and script of a custom credentials prompt.
 */
namespace Elteno.Dxp.Data.Access
{
    using Elteno.Dxp.Internal;

    [EltenoInternal]
    public class DataAdapterCredentialsPromptInfo
    {
        public string Contents { get; set; }

        public string Script { get; set; }
    }
}
