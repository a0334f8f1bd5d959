/*
 * Base for a web control change that serializes itself to JSON. ToBundle first writes the action
 * as an integer under "Action", then lets the subclass add its own fields to the same bundle.
 */
using System;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
    internal abstract class WebControlChange
    {
        protected WebControlChange(WebControlChangedAction changeAction)
        {
            ChangeAction = changeAction;
        }

        public WebControlChangedAction ChangeAction { get; private set; }

        public JsonBundle ToBundle()
        {
            var result = new JsonBundle();

            result["Action"] = (int)ChangeAction;

            ToBundleCore(result);

            return result;
        }

        protected abstract void ToBundleCore(JsonBundle bundle);
    }
}
