/*
 * Announces an operation on a resource of some type, naming either a single value or a list of
 * values. Each constructor fills exactly one of Value and Values and leaves the other null, and
 * Contents picks its format by checking Values. Type and operation are kept as enums but
 * serialized as names that parse back case-insensitively.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class RegisterResourceLifeCycleEvent : LifeCycleEvent
    {
        private ResourceType resourceType;
        private ResourceOperation operation;

        public RegisterResourceLifeCycleEvent(ResourceType resourceType, string value, ResourceOperation operation)
        {
            Value = value;
            this.resourceType = resourceType;
            this.operation = operation;
        }

        public RegisterResourceLifeCycleEvent(ResourceType resourceType, List<string> values, ResourceOperation operation)
        {
            Values = values;
            this.resourceType = resourceType;
            this.operation = operation;
        }

        /// <summary>
        /// Text that does not parse on read-in keeps the current value instead of throwing.
        /// </summary>
        [DataMember(Name = "ResourceType")]
        public string ResourceType
        {
            get { return resourceType.ToString(); }
            private set
            {
                if (System.Enum.TryParse(value, true, out ResourceType resourceType))
                {
                    this.resourceType = resourceType;
                }
            }
        }

        [DataMember(Name = "Value")]
        public string Value { get; private set; }

        /// <summary>
        /// The list is stored by reference as passed, so later changes by the caller show up here.
        /// </summary>
        [DataMember(Name = "Values")]
        public List<string> Values { get; private set; }

        [DataMember(Name = "Operation")]
        public string Operation
        {
            get { return operation.ToString(); }
            private set
            {
                if (System.Enum.TryParse(value, true, out ResourceOperation operation))
                {
                    this.operation = operation;
                }
            }
        }

        internal override string Contents
        {
            get 
            {
                // A list holding a and b renders as ['a', 'b'], and an empty list gives []. A
                // single value renders in quotes, as 'value'.
                if (Values != null)
                {
                    return $"RegisterResourceLifeCycleEvent: {Operation} {ResourceType} [{string.Join(", ", Values.Select(v => "'" + v + "'"))}]";
                }
                return $"RegisterResourceLifeCycleEvent: {Operation} {ResourceType} '{Value}'";
            }
        }
    }
}
