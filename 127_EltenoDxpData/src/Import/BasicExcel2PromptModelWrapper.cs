/*
 * Adds nothing to Excel2PromptModelWrapper; it only gives the wrapper a concrete, sealed,
 * serializable type that is marked as not persisted.
 */
using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.InformationModel.Prompts;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Just a wrapper around an <see cref="Excel2PromptModel"/>.
    /// </summary>
    [NotPersisted]
    [Serializable]
    sealed class BasicExcel2PromptModelWrapper : Excel2PromptModelWrapper
    {
        public BasicExcel2PromptModelWrapper(Excel2PromptModel excel2PromptModel) : base(excel2PromptModel)
        {
        }
    }
}
