/*
 * Keeps an array whose element type could not be resolved, together with its serialized type info
 * and a flag saying whether it holds enums or objects. It takes part in the two-pass explicit
 * cloning driven by a CloneDict. Cloning returns the same instance for enum arrays. For object
 * arrays it makes a shallow copy in which every IExplicitlyClonable element is replaced by its
 * clone, and each clone is registered in dict.Clonables. UpdateReferences then forwards to the
 * clonable elements.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// <para>
    /// Provides a mechanism to preserve arrays with unknown types in serialization.
    /// <para>
    /// This is based on that within a set of "unknown" types, it is likely that unknown array types are present too, and should be preserved.
    /// </para>
    /// </para>
    /// </summary>
    /// <remarks>
    /// Is not a stand-in.
    /// </remarks>
    [DoNotUseOutsideAssembly]
    internal sealed class UnknownObjectArray : IExplicitlyClonable
    {
        private readonly SerializedTypeInfo typeInfo;
        private readonly Array array;
        private readonly bool enums;

        private UnknownObjectArray(SerializedTypeInfo typeInfo, Array array, bool enums)
        {
            this.typeInfo = typeInfo;
            this.array = array;
            this.enums = enums;
        }

        #region Properties
        internal SerializedTypeInfo TypeInfo { get { return this.typeInfo; } }

        internal Array Array { get { return this.array; } }

        internal bool HoldsEnums { get { return this.enums; } }

        internal bool HoldsObjects { get { return !this.enums; } }
        #endregion

        #region IExplicitlyClonable Members

        object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext serContext, StreamingContext deserContext)
        {
            // Enum arrays are shared, not copied, so the clone and the original are the same
            // object.
            if (this.HoldsEnums)
            {
                return this;
            }

            // Array.Clone is shallow. For example, with three elements where only index 1 is
            // clonable, index 1 gets a fresh clone while indexes 0 and 2 still refer to the same
            // objects as the original.
            var clonedArray = (Array)this.array.Clone();
            for (int i = 0; i < clonedArray.Length; i++)
            {
                var element = clonedArray.GetValue(i) as IExplicitlyClonable;
                if (element != null)
                {
                    var clone = element.Clone(dict, targetState, serContext, deserContext);
                    // The cast requires every element clone to implement IExplicitlyClonable.
                    // Registering it in dict.Clonables keeps it in the dict alongside the other
                    // clones.
                    dict.Clonables.Add((IExplicitlyClonable)clone);
                    clonedArray.SetValue(clone, i);
                }
            }

            return new UnknownObjectArray(this.typeInfo, clonedArray, this.enums);
        }

        void IExplicitlyClonable.UpdateReferences(CloneDict dict)
        {
            // When this runs on a clone, this.array is the cloned array, so the element clones
            // made above are the ones updated.
            foreach (var element in this.array)
            {
                if (element is IExplicitlyClonable explicitlyClonable)
                {
                    explicitlyClonable.UpdateReferences(dict);
                }
            }
        }
        #endregion

        #region Factory
        internal static UnknownObjectArray Enums(SerializedTypeInfo typeInfo, Array array)
        {
            return new UnknownObjectArray(typeInfo, array, true);
        }

        internal static UnknownObjectArray Objects(SerializedTypeInfo typeInfo, Array array)
        {
            return new UnknownObjectArray(typeInfo, array, false);
        }
        #endregion
    }
}
