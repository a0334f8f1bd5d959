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
    }
}
