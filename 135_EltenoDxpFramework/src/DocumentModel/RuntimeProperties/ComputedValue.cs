/*
 * pairs a computed value with the validity information it was computed under, so a later read can
 * apply the same generation limits to whichever runtime property is evaluating at that time.
 */
namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties {
    [global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class ComputedValue<T> {
        private readonly RuntimePropertyValueValidity runtimePropertyValueValidity;

        private readonly T value;


        public ComputedValue(T value, RuntimePropertyValueValidity runtimePropertyValueValidity) {
            this.value = value;
            this.runtimePropertyValueValidity = runtimePropertyValueValidity;
        }

        public T Value {
            get { return value; }
        }

        public RuntimePropertyValueValidity RuntimePropertyValueValidity {
            get { return runtimePropertyValueValidity; }
        }

        /// <summary>
        /// delegates entirely to the stored validity object; the value itself plays no part
        /// </summary>
        public void LimitGenerationsUsedByRuntimeProperty() {
            runtimePropertyValueValidity.LimitGenerationsUsedByRuntimeProperty();
        }
    }
}
