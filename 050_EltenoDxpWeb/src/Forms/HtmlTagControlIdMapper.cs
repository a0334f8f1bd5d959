/*
 * Gives each local key a random 32-digit hex identifier and keeps it, so repeated lookups with the
 * same key return the same id for this mapper's lifetime. SetIdentifier writes that id onto a
 * control.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.HtmlControls;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Web.Forms
{
    [DoNotUseOutsideAssembly]
    internal sealed class HtmlTagControlIdMapper
    {
        private readonly Dictionary<string, string> identifiers = new Dictionary<string, string>();

        public string GetIdentifier(string localKey)
        {
            if (!this.identifiers.ContainsKey(localKey))
            {
                this.identifiers.Add(localKey, Guid.NewGuid().ToString("N"));
            }
            return this.identifiers[localKey];
        }

        public void SetIdentifier(HtmlTagControl control, string localKey)
        {
            Robustness.ValidateArgumentNotNull("control", control);
            control.Id = GetIdentifier(localKey);
        }
    }
}
