/*
 * A document node that stores one prompt definition, with its selected values, as an undoable,
 * serializable property. The normal constructor wraps the definition for storage. The
 * serialization constructor and GetObjectData read and write the same property name, so those two
 * must stay in step. AddToHashValue adds the definition's internal key and then its selected
 * values, typed by a visitor chosen from the prompt's value type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Access.Modeling.Prompting
{
    [Serializable]
    [PersistenceVersion(21, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
    sealed class ConnectionPromptValue : DocumentNode
    {
        private readonly UndoableProperty<SerializablePromptDefinition> promptDefinition;

        public ConnectionPromptValue(PromptDefinition definition)
        {
            // The definition is stored wrapped in SerializablePromptDefinition, and the
            // PromptDefinition getter unwraps it again.
            CreateProperty(PrivatePropertyNames.PromptDefinition, out promptDefinition, new SerializablePromptDefinition(definition));
        }

        private ConnectionPromptValue(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.PromptDefinition, out promptDefinition);
        }

        public PromptDefinition PromptDefinition
        {
            get
            {
                return promptDefinition.Value.PromptDefinition;
            }
        }

        /// <summary>
        /// The key is added first and the values second. The visitor unboxes each selected value as
        /// the visited type, so every value must be boxed as exactly that type or the cast fails.
        /// </summary>
        public void AddToHashValue(HashValueBuilder promptValueHashBuilder)
        {
            promptValueHashBuilder.Add(PromptDefinition.InternalKey);

            var visitor = new AddToHashValueVisitor(promptValueHashBuilder, PromptDefinition.SelectedValues);
            PromptDefinition.ValueType.Accept(visitor);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, promptDefinition);
        }

        private abstract class PrivatePropertyNames : PropertyNames
        {
            #region Properties and private fields
            public static readonly PropertyName PromptDefinition = CreatePropertyName("PromptDefinition");
            #endregion
        }

        /// <summary>
        /// The Date, DateTime and Time types all add DateTime arrays, and strings go through
        /// AddStrings rather than AddArray.
        /// </summary>
        private class AddToHashValueVisitor : IDataValueTypeVisitor
        {
            private readonly IEnumerable<object> promptValues;
            private readonly HashValueBuilder promptValueHashBuilder;

            public AddToHashValueVisitor(HashValueBuilder hashValueBuilder, IEnumerable<PromptValue> promptValues)
            {
                // This selection is lazy and is enumerated only when the visit method runs.
                this.promptValues = promptValues.Select(v => v.Value);
                promptValueHashBuilder = hashValueBuilder;
            }

            public void VisitBinary()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<byte[]>().ToArray());
            }

            public void VisitBool()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<bool>().ToArray());
            }

            public void VisitDate()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<DateTime>().ToArray());
            }

            public void VisitDateTime()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<DateTime>().ToArray());
            }

            public void VisitDecimal()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<decimal>().ToArray());
            }

            public void VisitDouble()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<double>().ToArray());
            }

            public void VisitFloat()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<float>().ToArray());
            }

            public void VisitInt()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<int>().ToArray());
            }

            public void VisitLong()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<long>().ToArray());
            }

            public void VisitString()
            {
                promptValueHashBuilder.AddStrings(promptValues.Cast<string>());
            }

            public void VisitTime()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<DateTime>().ToArray());
            }

            public void VisitTimeSpan()
            {
                promptValueHashBuilder.AddArray(promptValues.Cast<TimeSpan>().ToArray());
            }
        }
    }
}
