/*
 * Holds a fixed, ordered array of script parameters behind a read-only enumerable, with value
 * equality that ignores order and matches parameters by name. The array is filled once and nothing
 * changes it afterwards. The public constructor fills it from any sequence, the private
 * constructor leaves it empty for the shared Empty instance, and the serialization constructor
 * reads it back. Serialization writes and reads the same "Parameters" key, so both sides must keep
 * that key in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Scripting
{
    /// <summary>
    /// A collection of script parameters.
    /// </summary>
    [Immutable]
    [NotPersisted]
    [Serializable]
    [ApiVersion("3.3.0")]
    public sealed class ScriptParameterCollection : ISerializable, IEnumerable<ScriptParameter>
    {
        private readonly ScriptParameter[] parameters;

        /// <summary>
        /// Constructs a ScriptParameterCollection with the given parameters.
        /// </summary>
        /// <param name="parameters">the new parameters</param>
        [ApiVersion("12.0.0")]
        public ScriptParameterCollection(IEnumerable<ScriptParameter> parameters)
        {
            Robustness.ValidateArgumentNotNull("parameters", parameters);
            // ToArray takes a snapshot, so later changes to the caller's sequence do not reach
            // this collection.
            this.parameters = parameters.ToArray();
        }

        private ScriptParameterCollection()
        {
            parameters = Array.Empty<ScriptParameter>();
        }

        private ScriptParameterCollection(SerializationInfo info, StreamingContext context)
        {
            // Reads the array stored under the key written by GetObjectData; renaming either key
            // breaks round trips of serialized collections.
            parameters = (ScriptParameter[])info.GetValue("Parameters", typeof(ScriptParameter[]));
        }

        /// <summary>
        /// Gets the number of parameters in this collection.
        /// </summary>
        [ApiVersion("3.3.0")]
        public int Count { get { return parameters.Length; } }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator object that can be used to navigate through the script parameters in this collection.
        /// </summary>
        /// <returns>an enumerator object</returns>
        [ApiVersion("3.3.0")]
        public IEnumerator<ScriptParameter> GetEnumerator()
        {
            // Yields parameters in the stored order, lazily, one per MoveNext.
            foreach (ScriptParameter scriptParameter in parameters)
            {
                yield return scriptParameter;
            }
        }

        /// <summary>Returns true if a parameter with the given name exists in the collection, otherwise false.</summary>
        /// <param name="parameterName">the name</param>
        /// <returns>a Boolean value</returns>
        [ApiVersion("12.0.0")]
        public bool HasParameterWithName(string parameterName)
        {
            // Compares names with the ordinal helper; an empty collection returns false for any
            // name.
            return parameters.Any(p => p.Name.EqualsOrdinal(parameterName));
        }

        /// <inheritdoc/>
        [ApiVersion("12.0.0")]
        public override bool Equals(object obj)
        {
            var otherParams = obj as ScriptParameterCollection;
            if (otherParams == null)
            {
                return false;
            }

            if (ReferenceEquals(this, otherParams))
            {
                return true;
            }

            // Equal counts plus a same-named, equal partner for every parameter here make the two
            // collections equal regardless of order, so [a, b] equals [b, a].
            if (Count != otherParams.Count)
            {
                return false;
            }

            using (IEnumerator<ScriptParameter> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var parameter = enumerator.Current;

                    // Finds the partner by name with string ==; if the other collection holds two
                    // parameters of that name, only the first one is compared.
                    var otherParameter = otherParams.FirstOrDefault(op => op.Name == parameter.Name);

                    if (otherParameter == null)
                    {
                        return false;
                    }

                    if (!otherParameter.Equals(parameter))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <inheritdoc/>
        [ApiVersion("12.0.0")]
        public override int GetHashCode()
        {
            var hashCode = 31;
            // Sorting by name makes the hash independent of stored order, which keeps it
            // consistent with Equals, which also ignores order; an empty collection hashes to 31.
            foreach (var parameter in this.OrderBy(s => s.Name))
            {
                hashCode = hashCode * 486187739 * parameter.GetHashCode();
            }

            return hashCode;
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Parameters", parameters, typeof(ScriptParameter[]));
        }

        #region Internal members

        /// <summary>
        /// Shared zero-length instance built by the private constructor, so no argument check runs.
        /// </summary>
        internal static readonly ScriptParameterCollection Empty = new ScriptParameterCollection();

        #endregion
    }
}
