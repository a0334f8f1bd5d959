/*
 * Enumerates the operations a predictive modeling tool can run, from creating, refitting and
 * editing a model to exporting, importing or opening its page. Each member carries a localizable
 * description key, and members take implicit values 0 to 9 in declaration order, so reordering
 * changes their numbers.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Predictives
{
    [System.Serializable]
    [PersistenceVersion(11, 0)]
    internal enum ToolOperationMode
    {
        [LocalizableDescription("PredictiveToolOperationMode_CreateModel")]
        CreateModel,

        [LocalizableDescription("PredictiveToolOperationMode_RefitModel")]
        RefitModel,

        [LocalizableDescription("PredictiveToolOperationMode_EditModel")]
        EditModel,

        /// <summary>
        /// EvalModel is the one member whose name differs from its description key, which spells
        /// out EvaluateModel.
        /// </summary>
        [LocalizableDescription("PredictiveToolOperationMode_EvaluateModel")]
        EvalModel,

        [LocalizableDescription("PredictiveToolOperationMode_PredictModel")]
        PredictModel,

        [LocalizableDescription("PredictiveToolOperationMode_DuplicateModel")]
        DuplicateModel,

        [LocalizableDescription("PredictiveToolOperationMode_DeleteModel")]
        DeleteModel,

        [LocalizableDescription("PredictiveToolOperationMode_ExportModel")]
        ExportModel,

        [LocalizableDescription("PredictiveToolOperationMode_ImportModel")]
        ImportModel,

        [LocalizableDescription("PredictiveToolOperationMode_OpenModelPage")]
        OpenModelPage,
    }
}
