/*
 * Holds the choices a predictive modeling prompt reads and writes: the owning document, whether a
 * model is created or edited, the model's name, comment, type and method, its source table,
 * formula, weight and response columns, and two groups of optional numeric tuning values. Every
 * property reads or writes its backing field directly, with no checks or side effects, so callers
 * must do any validation. Only the document is fixed at construction; everything else can change
 * later.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Predictives;

namespace Elteno.Dxp.Application.Predictives
{
    internal class PredictiveModelingToolPromptModel
    {
        /// <summary>
        /// Set once in the constructor and never reassigned, which is why Document has no setter.
        /// </summary>
        private readonly Document document;
        private PredictiveModelingDialogAction dialogAction;
        private ModelingType modelingType;
        private string modelingName;
        private string modelingComment;
        private ModelingMethod modelingMethod;
        private string sourceTableName;
        private string modelingFormula;
        private string weightsColumnName;
        private string responseColumnName;
        private string responseLevel;

        /// <summary>
        /// Nullable so that "no value given" (null) stays distinct from an explicit 0; these start
        /// as null and stay null until a caller sets them.
        /// </summary>
        private int? maximumIterations;
        private double? convergenceTolerance;

        private int? minimumSplit;
        private int? maximumDepth;
        private double? complexityParam;
        private int? crossValidationGroupSize;

        private bool isEditingModel;
        
        /// <summary>
        /// The document is stored as passed, with no null check. Strings start as null and enums
        /// start at their default values.
        /// </summary>
        public PredictiveModelingToolPromptModel(Document doc)
        {
            document = doc;
            // A new prompt starts in create mode. DialogAction and IsEditingModel are separate
            // fields, and setting one never updates the other.
            dialogAction = PredictiveModelingDialogAction.CreateNewModel;
            isEditingModel = false;
        }

        public Document Document { get { return document; } }
        public PredictiveModelingDialogAction DialogAction { get { return dialogAction; } set { dialogAction = value; } }
        public ModelingType ModelingType { get { return modelingType; } set { modelingType = value; } }
        public string ModelingName { get { return modelingName; } set { modelingName = value; } }
        public string ModelingComment { get { return modelingComment; } set { modelingComment = value; } }
        public ModelingMethod ModelingMethod { get { return modelingMethod; } set { modelingMethod = value; } }
        public string SourceTableName { get { return sourceTableName; } set { sourceTableName = value; } }
        public string ModelingFormula { get { return modelingFormula; } set { modelingFormula = value; } }
        public string WeightsColumnName { get { return weightsColumnName; } set { weightsColumnName = value; } }
        public string ResponseColumnName { get { return responseColumnName; } set { responseColumnName = value; } }
        public string ResponseLevel { get { return responseLevel; } set { responseLevel = value; } }

        public int? MaximumIterations { get { return maximumIterations; } set { maximumIterations = value; } }
        public double? ConvergenceTolerance { get { return convergenceTolerance; } set { convergenceTolerance = value; } }

        public int? MinimumSplit { get { return minimumSplit; } set { minimumSplit = value; } }
        public int? MaximumDepth { get { return maximumDepth; } set { maximumDepth = value; } }
        public double? ComplexityParameter { get { return complexityParam; } set { complexityParam = value; } }
        public int? CrossValidationGroupSize { get { return crossValidationGroupSize; } set { crossValidationGroupSize = value; } }
        /// <summary>
        /// Independent of DialogAction, so callers must keep the two consistent themselves.
        /// </summary>
        public bool IsEditingModel { get { return isEditingModel; } set { isEditingModel = value; } }
    }
}
