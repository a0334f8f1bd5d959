using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Wrapper class for any non-nullable type that need to implement <see cref="IDisposableRuntimePropertyValue" />.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DisposableRuntimePropertyValueWrapper<T> : IDisposableRuntimePropertyValue {

		/// <summary>
		/// The value stored in this wrapper (yes, it is immutable hence no details on how update these).
		/// </summary>
		private readonly T value;

		/// <summary>
		/// Constructs a new <c>DisposableRuntimePropertyValueWrapper</c>.
		/// </summary>
		/// <remarks>
		/// The wrapper is immutable and the value cannot changed.
		/// </remarks>
		/// <param name="value"> the value that the wrapper wraps</param>
		[DoNotUseOutsideAssembly]
		internal DisposableRuntimePropertyValueWrapper(T value) {
			this.value = value;
		}

		/// <summary>
		/// The value wrapped by this class.
		/// </summary>
		public T Value {
			get { return value; }
		}

		void IDisposableRuntimePropertyValue.Dispose() {
			// Disposes the wrapped value only if it implements IDisposable; other values, and
			// null, are left alone.
			if(Value is IDisposable) {
				((IDisposable)Value).Dispose();
			}
		}
	}
}
