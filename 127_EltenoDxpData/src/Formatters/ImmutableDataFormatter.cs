using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Formatters
{
    /// <summary>
    /// Represents an immutable wrapper around a <see cref="DataFormatterBase"/> instance.
    /// </summary>
    /// <remarks>The wrapper base is instantiated such that it provides a read-only formatter copy of the input formatter. For its properties and methods to be useful, the instantiated input formatter must be a singleton or take a frozen type as a constructor argument (see examples below). 
    /// Examples of valid constructor arguments for such a formatter: <see cref="NumberFormatter"/> that is instantiated from <see cref="DataType"/> that should be made frozen before calling 
    /// its creation method. <see cref="GuidFormatter.Instance"/> , which is a singleton.
    /// </remarks>
    [Serializable, Immutable]
    [PersistenceVersion(6, 0)]
    internal sealed class ImmutableDataFormatter : ISerializable, IDataFormatter
    {
        /// <summary>
        /// Creates a new immutable wrapper around the provided <paramref name="formatter"/>.
        /// </summary>
        public ImmutableDataFormatter(DataFormatterBase formatter)
        {
            Robustness.ValidateArgumentNotNull("formatter", formatter);
            // Holds a read-only copy, so later changes to the argument do not reach this wrapper.
            this.formatter = formatter.AsReadOnly();
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        private ImmutableDataFormatter(SerializationInfo info, StreamingContext context)
        {
            // The stored formatter is restored as it was serialized, without calling AsReadOnly
            // again.
            formatter = (DataFormatterBase)info.GetValue("Formatter", typeof(DataFormatterBase));
        }

        /// <summary>
        /// Returns the formatter wrapped by this ImmutableDataFormatter.
        /// </summary>
        /// <returns>The formatter wrapped by this ImmutableDataFormatter.</returns>
        public DataFormatterBase GetReadOnlyFormatter()
        {
            return formatter;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // This key must match the one read in the deserialization constructor.
            info.AddValue("Formatter", formatter);
        }

        /// <summary>
        /// Every member below simply passes the call on to the read-only copy.
        /// </summary>
        public string Format(object obj)
        {
            return formatter.Format(obj);
        }

        public string FormatInvalid(string error)
        {
            return formatter.FormatInvalid(error);
        }

        public object Parse(string str)
        {
            return formatter.Parse(str);
        }

        public bool TryParse(string str, out object result)
        {
            return formatter.TryParse(str, out result);
        }

        #region Fields

        readonly DataFormatterBase formatter;

        #endregion
    }
}
