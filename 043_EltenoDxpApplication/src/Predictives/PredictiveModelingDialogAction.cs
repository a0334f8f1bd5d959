/*
 * Lists the actions a predictive modeling dialog can report, each with a Description text; members
 * take implicit values 0 to 4 in declaration order.
 */
using Elteno.Dxp.Framework.Persistence;
using System;
using System.ComponentModel;

namespace Elteno.Dxp.Application.Predictives
{
    [Serializable]
    [PersistenceVersion(3, 0)]
    internal enum PredictiveModelingDialogAction
    {
        [Description("Create New Model")]CreateNewModel,
        [Description("Replace Existing Model")]ReplaceExistingModel,
        [Description("Update Existing Model")]UpdateExistingModel,
        [Description("Edit Without Renaming")]EditDoNotRename,
        [Description("Name Or Method Changed")]NameSelectionChanged
    }
}
