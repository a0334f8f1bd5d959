/*
 * Shows the dialog for the ReplaceValues transformation: it hands the wrapped transformation and
 * its input metadata to the base dialog and, on OK, applies the parsed values through the
 * transformation's Replace method.
 */
#region Using directives

using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web;

#endregion

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// Presents options for the ReplaceValues transformation.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReplaceValuesPromptControl : ReplaceValuesBasePromptControl
    {
        /// <summary>
        /// The whole prompt model is kept so its Transformation can be reached when the user
        /// confirms.
        /// </summary>
        private readonly TransformationPromptModel<ReplaceValuesTransformation> model;

        public ReplaceValuesPromptControl(TransformationPromptModel<ReplaceValuesTransformation> promptModel)
            : base(promptModel.Transformation, promptModel.InputMeta)
        {
            this.model = promptModel;
        }

        public override string Title => WebControlResources.ReplaceValuesPromptControl_Title;
        internal override string HelpTopicId => "205038";

        public override void UpdatePromptModel(object newValue, object previousValue, DataColumnSignature changedColumn)
        {
            // The base class's input metadata is passed along with the parsed values and the
            // selected column.
            this.model.Transformation.Replace(newValue, previousValue, changedColumn, this.InputMeta);
        }
    }
}
