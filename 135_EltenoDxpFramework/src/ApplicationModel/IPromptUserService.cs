/*
 * Shows a prompt model to the user and returns its PromptResult; callers can check first whether
 * prompting works at all and whether a given model type can be prompted.
 */
using System;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal interface IPromptUserService
    {
        PromptResult Prompt(object promptModel, Type modelType);

        bool IsPromptSupported();

        bool CanPrompt(Type modelType);

        void ExecuteCustomScript(Action action);
    }
}
