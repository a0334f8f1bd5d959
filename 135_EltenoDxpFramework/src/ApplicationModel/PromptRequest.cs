/*
 * Holds one prompt model and its outcome. The result starts as Cancel, so it stays cancelled
 * unless PromptResult is set.
 */
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    class PromptRequest
    {
        private readonly object promptModel;
        private PromptResult promptResult;
        private Exception exception;

        public PromptRequest(object promptModel)
        {
            this.promptModel = promptModel;
            promptResult = PromptResult.Cancel;
        }

        public object PromptModel => promptModel;

        public void ValidateAndThrowExceptionIfNecessary()
        {
            if (exception != null)
            {
                throw ExceptionHelper.TargetInvocation(exception);
            }

            // A stored exception is checked first, so it takes precedence over a Cancel result and
            // is rethrown wrapped through ExceptionHelper.TargetInvocation. Otherwise a result
            // still at Cancel throws PromptCanceledException.
            if (promptResult == PromptResult.Cancel)
            {
                throw new PromptCanceledException();
            }
        }

        public PromptResult PromptResult { get => promptResult; internal set => promptResult = value; }

        public void SetException(Exception e)
        {
            Robustness.ValidateArgumentNotNull("e", e);
            exception = e;
        }
    }
}
