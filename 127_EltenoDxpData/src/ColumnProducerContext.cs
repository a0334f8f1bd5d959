/*
 * Identifies a column producer by type alone: a plain instance holds no data, reports itself as
 * not private, equals every other plain instance and serializes as an empty record that subclasses
 * extend.
 */
namespace Elteno.Dxp.Data
{
    using System;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Framework.Persistence;
    
    /// <summary>
    /// Context used to identify a producer.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)] // Added in 7.0.
    internal class ColumnProducerContext : IEquatable<ColumnProducerContext>, ISerializable
    {
        public ColumnProducerContext()
        {            
        }

        protected ColumnProducerContext(SerializationInfo info, StreamingContext context)
        {            
        }

        public virtual bool IsPrivate
        {
            get { return false; }
        }

        public virtual bool Equals(ColumnProducerContext other)
        {
            // The exact type check keeps a subclass instance from ever equalling a plain one, even
            // when it is passed in as the base type.
            return (other != null) && (other.GetType() == typeof(ColumnProducerContext));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ColumnProducerContext);
        }

        public override int GetHashCode()
        {
            // A constant hash fits equality here, since all plain instances are equal to one
            // another.
            return 17;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
