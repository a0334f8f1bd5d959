/*
 * Serializable exception type that carries only a message string.
 */
using System;
using Composite.Data.CompositeClient;

namespace Composite.Data.Types
{
    [Serializable]
    public class CompositeConversionException : Exception
    {
        public CompositeConversionException(string msg) : base(msg)
        {
        }
    }
}
