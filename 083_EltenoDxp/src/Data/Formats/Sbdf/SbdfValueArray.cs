namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Formats.Stdf;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// The values of one column in one slice, held either plainly or run-length encoded (each run
    /// one value and how many times it repeats).
    /// </summary>
    public sealed class SbdfValueArray
    {
        private readonly Array values;
        private readonly int[] runLengths;

        private SbdfValueArray(StdfValueType valueType, Array values, int[] runLengths, int count)
        {
            ValueType = valueType;
            this.values = values;
            this.runLengths = runLengths;
            Count = count;
        }

        /// <summary>
        /// Gets the type of the values.
        /// </summary>
        public StdfValueType ValueType { get; }

        /// <summary>
        /// Gets the number of values.
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Gets whether the values are run-length encoded.
        /// </summary>
        public bool IsRunLengthEncoded => this.runLengths != null;

        /// <summary>
        /// Holds <paramref name="values"/> as they are.
        /// </summary>
        public static SbdfValueArray CreateDefaultArrayEncoding(StdfValueType valueType, Array values)
        {
            Robustness.ValidateNotNull("valueType", valueType);
            Robustness.ValidateNotNull("values", values);
            return new SbdfValueArray(valueType, (Array)values.Clone(), null, values.Length);
        }

        /// <summary>
        /// Holds <paramref name="values"/> run-length encoded: each run of equal values is kept once
        /// with its length.
        /// </summary>
        public static SbdfValueArray CreateRunLengthArrayEncoding(StdfValueType valueType, Array values)
        {
            Robustness.ValidateNotNull("valueType", valueType);
            Robustness.ValidateNotNull("values", values);
            var runValues = new List<object>();
            var runLengths = new List<int>();
            for (int i = 0; i < values.Length; i++)
            {
                object value = values.GetValue(i);
                if (runValues.Count > 0 && Equals(runValues[runValues.Count - 1], value))
                {
                    runLengths[runLengths.Count - 1]++;
                }
                else
                {
                    runValues.Add(value);
                    runLengths.Add(1);
                }
            }

            Array runArray = Array.CreateInstance(values.GetType().GetElementType(), runValues.Count);
            for (int i = 0; i < runValues.Count; i++)
            {
                runArray.SetValue(runValues[i], i);
            }

            return new SbdfValueArray(valueType, runArray, runLengths.ToArray(), values.Length);
        }

        /// <summary>
        /// Holds the flags <paramref name="values"/> (such as which values are invalid) as bool values.
        /// </summary>
        public static SbdfValueArray CreateBoolArrayEncoding(bool[] values)
        {
            return CreateDefaultArrayEncoding(StdfValueType.Bool, values);
        }

        /// <summary>
        /// Gets the values, decoded into a new array of their runtime type.
        /// </summary>
        public Array GetValues()
        {
            if (this.runLengths == null)
            {
                return (Array)this.values.Clone();
            }

            Array result = Array.CreateInstance(this.values.GetType().GetElementType(), Count);
            int index = 0;
            for (int run = 0; run < this.runLengths.Length; run++)
            {
                object value = this.values.GetValue(run);
                for (int i = 0; i < this.runLengths[run]; i++)
                {
                    result.SetValue(value, index++);
                }
            }

            return result;
        }
    }
}
