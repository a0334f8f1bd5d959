using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Collection of parameters with values.
    /// </summary>
    [DataAccessApi]
    public sealed class SqlParameterCollection : SqlTreeNode, IEnumerable<KeyValuePair<string, SqlParameterValue>>
    {
        /// <summary>
        /// This key is kept in the same dictionary as the real query parameters. A query parameter
        /// with the same name would clash with it, and AddUserDefinedAttributes would then throw
        /// when it calls Add.
        /// </summary>
        private const string UserDefinedColumnAttributesKey = "Elteno.UserDefinedColumnAttributes";
        /// <summary>
        /// This shares the parameter dictionary in the same way as the column attributes key, so
        /// the same rule on name clashes applies.
        /// </summary>
        private const string UserDefinedNamedParameterAttributesKey = "Elteno.UserDefinedNamedParameterAttributes";

        private readonly IDictionary<string, SqlParameterValue> parameters;

        /// <summary>
        /// Starts with an empty collection. SqlQuery uses this when it is given no parameters, so
        /// its Parameters property is never null.
        /// </summary>
        internal SqlParameterCollection()
        {
            this.parameters = new Dictionary<string, SqlParameterValue>();
        }

        internal SqlParameterCollection(IDictionary<string, SqlParameterValue> parameters)
        {
            // The entries are copied into a new dictionary, so later changes to the caller's
            // dictionary do not reach this node.
            this.parameters = new Dictionary<string, SqlParameterValue>(parameters);
        }

        /// <summary>
        /// Gets the number of parameters in this collection.
        /// </summary>
        public int Count
        {
            get { return this.parameters.Count; }
        }

        /// <summary>
        /// Gets an SqlParameterValue in the Parameter collection by its name.
        /// </summary>
        /// <param name="name">The name of the Parameter object to find.</param>
        /// <returns>An SqlParameterValue.</returns>
        /// <exception cref="KeyNotFoundException">
        /// the parameter is not found.
        /// </exception>
        public SqlParameterValue this[string name]
        {
            get { return this.parameters[name]; }
        }

        /// <summary>
        /// Tries to gets an SqlParameterValue in the Parameter collection by its name.
        /// </summary>
        /// <param name="name">The name of the Parameter object to find.</param>
        /// <param name="value">The value if found, null otherwise.</param>
        /// <returns>True if the parameter was found, false otherwise.</returns>
        public bool TryGetValue(string name, out SqlParameterValue value)
        {
            return this.parameters.TryGetValue(name, out value);
        }

        /// <summary>
        /// Gets the user defined attributes set for added columns.
        /// </summary>
        /// <returns>True is <paramref name="userDefinedAttributes"/> are set, false otherwise.</returns>
        public bool TryGetUserDefinedColumnAttributes(out IDictionary<string, ReadOnlyAttributes> userDefinedAttributes)
        {
            // The attributes are stored as an ordinary parameter under a reserved key. They are
            // looked up exactly like query parameters.
            SqlParameterValue attributes;
            if (!this.parameters.TryGetValue(UserDefinedColumnAttributesKey, out attributes))
            {
                userDefinedAttributes = null;
                return false;
            }
            // The value is expected to be the single JSON string written by
            // AddUserDefinedAttributes. Single() throws if the stored value holds no values or
            // more than one.
            userDefinedAttributes = Dxp.Json.JsonSerializer.Deserialize<IDictionary<string, ReadOnlyAttributes>>((string)attributes.Values.Single());
            return true;
        }

        /// <summary>
        /// Gets the user defined attributes set for added named parameters.
        /// </summary>
        /// <returns>True is <paramref name="userDefinedAttributes"/> are set, false otherwise.</returns>
        public bool TryGetUserDefinedNamedParameterAttributes(out IDictionary<string, ReadOnlyAttributes> userDefinedAttributes)
        {
            SqlParameterValue attributes;
            if (!this.parameters.TryGetValue(UserDefinedNamedParameterAttributesKey, out attributes))
            {
                userDefinedAttributes = null;
                return false;
            }
            // This decodes the same way as the column attributes, only under the named-parameter
            // key.
            userDefinedAttributes = Dxp.Json.JsonSerializer.Deserialize<IDictionary<string, ReadOnlyAttributes>>((string)attributes.Values.Single());
            return true;
        }

        /// <summary>
        /// Returns a new collection and leaves this one unchanged. When both dictionaries are
        /// empty, this same instance comes back. Both arguments must be non-null, because Count is
        /// read on each.
        /// </summary>
        internal SqlParameterCollection AddUserDefinedAttributes(IDictionary<string, ReadOnlyAttributes> columnAttributes, IDictionary<string, ReadOnlyAttributes> namedParameterAttributes)
        {
            if (columnAttributes.Count == 0 && namedParameterAttributes.Count == 0)
                return this;

            // This is a copy of the current entries. Add throws ArgumentException if a reserved
            // key is already present, for example when this runs again on a collection it has
            // already produced.
            var systemParameters = this.ToDictionary(k => k.Key, v => v.Value);

            if (columnAttributes.Count > 0)
            {
                string serialized = Dxp.Json.JsonSerializer.Serialize(columnAttributes);
                // The attributes travel as a string-typed parameter. That way they stay with the
                // collection and take part in structural comparison and in query hash keys.
                systemParameters.Add(UserDefinedColumnAttributesKey, SqlQueryFactory.CreateParameterValue(DataValueType.String, serialized));
            }

            // A reserved key is added only for a non-empty dictionary, so a missing key means no
            // attributes of that kind.
            if (namedParameterAttributes.Count > 0)
            {
                string serialized = Dxp.Json.JsonSerializer.Serialize(namedParameterAttributes);
                systemParameters.Add(UserDefinedNamedParameterAttributesKey, SqlQueryFactory.CreateParameterValue(DataValueType.String, serialized));
            }

            // Goes through the factory, which builds a fresh node, rather than changing this one.
            return SqlQueryFactory.CreateParameterCollection(systemParameters);
        }

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator is the same as the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region IEnumerable<KeyValuePair<string, SqlParameterValue>> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the parameter values.
        /// </summary>
        /// <returns> An IEnumerator that represents the collection of parameter values. </returns>
        public IEnumerator<KeyValuePair<string, SqlParameterValue>> GetEnumerator()
        {
            return this.parameters.GetEnumerator();
        }

        #endregion

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            // Nodes of different types are ordered by their type before any content is looked at.
            // After that, the cast below cannot fail.
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;
            
            return StructuralCompareToImpl((SqlParameterCollection) right);
        }

        /// <summary>
        /// Collections are ordered by entry count first, then pair by pair by key and then by
        /// value. The pairs are taken in the dictionary's enumeration order, not looked up by key,
        /// so the result depends on that order.
        /// </summary>
        private int StructuralCompareToImpl(SqlParameterCollection right)
        {
            int compareResult = this.parameters.Count - right.parameters.Count;
            if(compareResult != 0)
                return compareResult;

            using(IEnumerator<KeyValuePair<string, SqlParameterValue>> thisEnumerator = this.GetEnumerator())
            using(IEnumerator<KeyValuePair<string, SqlParameterValue>> thatEnumerator = right.GetEnumerator())
            {
                while(thisEnumerator.MoveNext())
                {
                    // The counts are equal here, so the right side always has an element whenever
                    // the left side does. That is why the return value is not checked.
                    thatEnumerator.MoveNext();
                    
                    // Keys are compared ordinally, which is case-sensitive. "A" and "a" count as
                    // different parameters.
                    compareResult = StringComparer.Ordinal.Compare(thisEnumerator.Current.Key, thatEnumerator.Current.Key);

                    if (compareResult != 0)
                        return compareResult;

                    compareResult = thisEnumerator.Current.Value.StructuralCompareTo(thatEnumerator.Current.Value);

                    if (compareResult != 0)
                        return compareResult;
                }
            }

            return 0;
        }

        #endregion
    }
}
