/*
 * Carries a Cancelled flag, a file name and a filter as plain settable properties.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal sealed class SaveAsDialogPromptModel
    {
        public bool Cancelled { get; set; }

        public string FileName { get; set; }

        public string Filter { get; set; }
    }
}
