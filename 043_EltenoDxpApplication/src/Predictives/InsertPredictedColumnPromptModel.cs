/*
 * Holds the dialog choices for inserting a predicted column. It keeps the document, the chosen
 * data function model, the response and predictor column names the model was built with, and the
 * table and predictor column names matched to them. It has no matched response column. There is no
 * validation, and arrays are kept by reference.
 */
using Elteno.Dxp.Data.DataFunctions;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Class defining the property model for the analytic model choice dialog.
    /// </summary>
    internal class InsertPredictedColumnPromptModel
    {
        /// <summary>
        /// Only the document is fixed at construction; every other field starts null until a caller
        /// sets it.
        /// </summary>
        private readonly Document document;
        private DataFunction model;
        private string originalResponseColumnName;
        private string[] originalPredictorColumnNames;

        private string matchedDataTableName;
        private string[] matchedPredictorColumnNames;
        
        public InsertPredictedColumnPromptModel(Document doc)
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

        public string[] MatchedPredictorColumnNames
        {
            get { return matchedPredictorColumnNames; }
            set { matchedPredictorColumnNames = value; }
        }
    }
}
