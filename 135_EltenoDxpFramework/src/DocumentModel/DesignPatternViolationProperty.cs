using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Property that is meant to be immutable and is shared for sub-nodes, but for which we can not easily restrict changes at compile time.
    /// When changed, the property becomes a session override, and does not affect the shared value.
    /// Warning: This property will never return to it's original value, even if it's set again with an equal value.
    /// Use to migrate Node properties that are immutable, but share data between nodes.
    /// </summary>
    internal sealed class DesignPatternViolationProperty<T>
    {
        private T value;

        /// <summary>
        /// Creates a property that is meant to be immutable and is shared for sub-nodes, but for which we can not easily restrict changes at compile time.
        /// When changed, the property becomes a session override, and does not affect the shared value.
        /// Value types only, due to constraints in the property override solution.
        /// </summary>
        public DesignPatternViolationProperty(T initialValue)
        {
            // See PropertyOverride
            if (!typeof(T).IsValueType)
            {
                throw ExceptionHelper.NotSupported("Initial values should be value types. Was {0}", typeof(T).FullName);
            }

            this.value = initialValue;
        }

        /// <summary>
        /// Creates a property that is meant to be immutable and is shared for sub-nodes, but for which we can not easily restrict changes at compile time.
        /// When changed, the property becomes a session override, and does not affect the shared value.
        /// Value types only, due to constraints in the property override solution.
        /// </summary>
        public DesignPatternViolationProperty()
        {
            this.value = default(T);
        }

        /// <summary>
        /// Retrieves the current value stored in the property, according to Open for Write/Read rules.
        /// </summary>
        public T GetValue(DocumentNode node)
        {
            var internals = node.NodeInternals;
            T returnedValue;
            // Only shared nodes read the session override, and only when the current session has
            // one. Otherwise every caller sees the shared field.
            if (internals.IsSharedNode && SessionOverrides.CurrentOverrides.TryGetDesignPatternViolationValue(this, out returnedValue))
            {
                return returnedValue;
            }
            return this.value;
        }


        /// <summary>
        /// Sets the value, applied according to Open for Write/Read rules.
        /// </summary>
        public void SetValue(DocumentNode node, T value)
        {
            var internals = node.NodeInternals;
            // On a shared node the write goes only to the current session's overrides and the
            // shared value stays the same. From then on GetValue returns the override for that
            // session.
            if (internals.IsSharedNode)
            {
                SessionOverrides.CurrentOverrides.SetDesignPatternViolationValue(this, value);
                return;
            }
            // On a node that is not shared, the field is written directly, and later reads from
            // this property instance see the new value.
            this.value = value;
        }
    }
}
