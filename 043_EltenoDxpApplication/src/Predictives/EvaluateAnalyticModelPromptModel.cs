/*
 * Holds the choices of a dialog for evaluating an analytic model. It keeps the document, the
 * chosen data function model, the response and predictor column names the model was built with,
 * and the table and column names matched to them for evaluation. It is plain mutable state with no
 * validation. Every field except the document starts null until a caller sets it.
 */
using Elteno.Dxp.Data.DataFunctions;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Class defining the property model for the analytic model choice dialog.
    /// </summary>
    internal class EvaluateAnalyticModelPromptModel
    {
        private readonly Document document;
        private DataFunction model;
        private string originalResponseColumnName;
        private string[] originalPredictorColumnNames;

        /// <summary>
        /// Arrays are stored by reference, so a caller that changes an array after setting it also
        /// changes what these getters return.
        /// </summary>
        private string matchedDataTableName;
        private string matchedResponseColumnName;
        private string[] matchedPredictorColumnNames;

        public EvaluateAnalyticModelPromptModel(Document doc)
        {
            document = doc;
        }

        public Document Document
        {
            get { return document; }
        }

        public DataFunction Model
        {
            get { return model; }
            set { model = value; }
        }

        public string OriginalResponseColumnName
        {
            get { return originalResponseColumnName; }
            set { originalResponseColumnName = value; }
        }

        public string[] OriginalPredictorColumnNames
        {
            get { return originalPredictorColumnNames; }
            set { originalPredictorColumnNames = value; }
        }

        public string MatchedDataTableName
        {
            get { return matchedDataTableName; }
            set { matchedDataTableName = value; }
        }

        public string MatchedResponseColumnName
        {
            get { return matchedResponseColumnName; }
            set { matchedResponseColumnName = value; }
        }

        public string[] MatchedPredictorColumnNames
        {
            get { return matchedPredictorColumnNames; }
            set { matchedPredictorColumnNames = value; }
        }
    }
}
