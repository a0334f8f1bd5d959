using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Represents the results from the fitting model.
    /// </summary>
    [ApiVersion("2.1.0")]
    public sealed class FittingModelOutput
    {
        private List<ResultValueCollection> results;
        private List<string> errorMessages;
        private readonly int category;
        /// <summary>
        /// Maps each variable name to its variable and its position, which indexes the bit array
        /// used to catch duplicates.
        /// </summary>
        private readonly Dictionary<string, Pair<ResultVariable, int>> resultVariables;
        private readonly ColumnOrigin origin;

        [DoNotUseOutsideAssembly]
        internal FittingModelOutput(FittingModel fittingModel, int category, ColumnOrigin origin)
            : this(fittingModel, category, CreateValidationDictionary(fittingModel), origin)
        {
        }

        [DoNotUseOutsideAssembly]
        internal FittingModelOutput(FittingModel fittingModel, int category, Dictionary<string, Pair<ResultVariable, int>> validationDictionary, ColumnOrigin origin)
        {
            Robustness.ValidateArgumentNotNull("fittingModel", fittingModel);

            this.results = new List<ResultValueCollection>();
            this.errorMessages = new List<string>();
            this.category = category;
            this.resultVariables = validationDictionary;
            this.origin = origin;
        }

        [DoNotUseOutsideAssembly]
        internal static Dictionary<string, Pair<ResultVariable, int>> CreateValidationDictionary(FittingModel fittingModel)
        {
            var dictionary = new Dictionary<string, Pair<ResultVariable, int>>();
            foreach (var variable in fittingModel.ResultVariables)
            {
                // The position is the count so far, so positions run 0, 1, 2 in the model's order.
                // A repeated name throws from Dictionary.Add.
                dictionary.Add(variable.Name, new Pair<ResultVariable, int>(variable, dictionary.Count));
            }
            return dictionary;
        }

        /// <summary>
        /// Sets the fitting model result values.
        /// </summary>
        /// <param name="warnings">A collection of warnings. If empty or omitted CurveFitResult.Warnings will contain an empty list.</param>
        /// <param name="values">Values from the fitting of the data, all result variables must be assigned.</param>
        /// <remarks>This method will clear the results previously set by SetResult().</remarks>
        [ApiVersion("2.1.0")]
        public void SetResult(IEnumerable<string> warnings, params ResultValue[] values)
        {
            // Earlier results are discarded, so the last SetResult call wins.
            this.results.Clear();
            AddResult(warnings, values);
        }

        /// <summary>
        /// Sets the fitting model result values.
        /// </summary>
        /// <param name="warning">The warning to be presented in the UI. If omitted CurveFitResult.Warnings will contain an empty list.</param>
        /// <param name="values">Values from the fitting of the data, all result variables must be assigned.</param>
        /// <remarks>This method will clear the results previously set by SetResult().</remarks>
        [ApiVersion("2.1.0")]
        public void SetResult(string warning, params ResultValue[] values)
        {
            this.results.Clear();
            AddResult(warning, values);
        }

        /// <summary>
        /// Sets the fitting model result values.
        /// </summary>
        /// <param name="values">Values from the fitting of the data, all result variables must be assigned.</param>
        /// <remarks>This method will clear the results previously set by SetResult().</remarks>
        [ApiVersion("2.1.0")]
        public void SetResult(params ResultValue[] values)
        {
            this.results.Clear();
            AddResult(values);
        }

        /// <summary>
        /// Sets the fitting model result values.
        /// </summary>
        /// <param name="values">Values from the fitting of the data, all result variables must be assigned.</param>
        /// <remarks>This method will clear the results previously set by SetResult().</remarks>
        [ApiVersion("2.1.0")]
        public void SetResult(params double[] values)
        {
            this.results.Clear();
            AddResult(values);
        }

        /// <summary>
        /// Sets an error message from the fitting of the data given.
        /// </summary>
        /// <param name="message">The message of the error.</param>
        /// <remarks>This method will clear the errors previously set by SetError().</remarks>
        [ApiVersion("2.1.0")]
        public void SetError(string message)
        {
            // Only the error list is cleared. Results already set are kept.
            this.errorMessages.Clear();
            AddError(message);
        }

        internal void AddResult(IEnumerable<string> warnings, params ResultValue[] values)
        {
            var warningsList = new List<string>();
            // Null warnings are treated as no warnings, but any empty or null entry throws.
            if (warnings != null)
            {
                foreach (var warning in warnings)
                {
                    if (string.IsNullOrEmpty(warning))
                    {
                        throw new ArgumentException("The warnings cannot be empty strings.", "warnings");
                    }
                    warningsList.Add(warning);
                }
            }

            // The count must equal the number of declared variables. With 3 variables, passing 2
            // values throws even before the names are checked.
            if (resultVariables.Count != values.Length)
            {
                throw new ArgumentException("All declared result variables have to have values assigned.", "values");
            }

            var assignedVariables = new System.Collections.BitArray(resultVariables.Count, false);
            foreach (var value in values)
            {
                Pair<ResultVariable, int> variable;
                if (!resultVariables.TryGetValue(value.VariableName, out variable))
                {
                    throw new ArgumentException("The result variable was not found.", value.VariableName);
                }

                // A null value skips the type check, so any variable may be given a null.
                if (value.Value.Value != null)
                {
                    var type = DataType.ToDataType(value.Value.Value.GetType());
                    // Types need not match exactly. Two numeric types, two time types, or two
                    // TimeSpans count as compatible.
                    if (variable.First.DataType != type && !AreBothNumericTimeOrTimeSpan(variable.First.DataType, type))
                    {
                        throw new ArgumentException("The result variable has incorrect type.", value.VariableName);
                    }
                }

                // Catches a name given twice. Together with the count check, this means every
                // variable is assigned exactly once.
                if (assignedVariables.Get(variable.Second))
                {
                    throw new ArgumentException("The result variable has already been assigned.", value.VariableName);
                }
                assignedVariables.Set(variable.Second, true);
            }

            var result = new ResultValueCollection(values, warningsList);
            results.Add(result);
        }

        internal void AddResult(string warning, params ResultValue[] values)
        {
            // A single warning is wrapped in an array, so a null or empty warning throws from the
            // overload above.
            AddResult(new string[] { warning }, values);
        }

        internal void AddResult(params ResultValue[] values)
        {
            AddResult(new string[0], values);
        }

        /// <summary>
        /// Values are matched to variables by position, following the dictionary's enumeration
        /// order. For variables (a, b), the input (1.5, 2) gives a = 1.5 and b = 2.
        /// </summary>
        internal void AddResult(params double[] values)
        {
            // Only the count is checked here. There is no type or duplicate check as in the
            // ResultValue overload.
            if (resultVariables.Count != values.Length)
            {
                throw new ArgumentException("All declared result variables has to have values assigned.", "values");
            }

            ResultValue[] rvValues = new ResultValue[values.Length];
            int i = 0;
            foreach (var variable in resultVariables.Values)
            {
                rvValues[i] = new ResultValue(variable.First.Name, values[i]);
                i++;
            }

            var result = new ResultValueCollection(rvValues);
            results.Add(result);
        }

        [DoNotUseOutsideAssembly]
        internal void AddResult()
        {
            // Adds a result with no values and skips the validation that requires every variable
            // to be assigned.
            results.Add(new ResultValueCollection(new ResultValue[0]));
        }

        internal void AddError(string message)
        {
            // Null or empty error messages are rejected.
            Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
            errorMessages.Add(message);
        }

        [DoNotUseOutsideAssembly]
        internal CurveFitResult AsReadOnly()
        {
            // Snapshot handed to the chart, carrying the category, results, errors and column
            // origin.
            return new CurveFitResult(category, results, errorMessages, origin);
        }

        private static bool AreBothNumericTimeOrTimeSpan(DataType type1, DataType type2)
        {
            // Numeric types match only other numeric types, and time types only other time types.
            return ((type1.IsNumeric && type2.IsNumeric) || (type1.IsTime && type2.IsTime) || (type1 == DataType.TimeSpan && type2 == DataType.TimeSpan));
        }
    }
}
