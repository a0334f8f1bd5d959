using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Enum persisted with document data from persistence version 11; reordering members changes
    /// stored values, so append only.
    /// </summary>
    [System.Serializable]
    [PersistenceVersion(11, 0)]
    internal enum ModelingType
    {
        [LocalizableDescription("PredictiveModelingType_RegressionModeling")]
        RegressionModeling,

        [LocalizableDescription("PredictiveModelingType_ClassificationModeling")]
        ClassificationModeling,

        /// <summary>The modeling type is not given: the operation works on an existing model.</summary>
        Undefined,

        /// <summary>The operation was started from the tool, not from a model's summary area.</summary>
        RegularTool,

        /// <summary>The operation was started from a model's summary area.</summary>
        SummaryArea,
    }
}
