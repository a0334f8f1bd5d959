using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Holds info required for commands. This info should not be shared since it may be used after the framework has
	/// forgotten the instance that created this object.
	/// 
	/// The object is shared at the point of the last invalidation to avoid collecting several generations. 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ViewPropertyValueInfo<T> : ISharedComponent {
		private readonly T value;
		private ValiditySpan validitySpan;

		public ViewPropertyValueInfo(T value, ValiditySpan validitySpan) {
			this.value = value;
			this.validitySpan = validitySpan;
		}

		public ValiditySpan ValiditySpan {
			get { return validitySpan; }
			set { validitySpan = value; }
		}


		/// <summary>
		/// Unlike RawGetValue, this limits the generations the span keeps alive for runtime
		/// properties before returning the value.
		/// </summary>
		public T GetValue() {
			validitySpan.LimitGenerationsUsedByRuntimeProperty();
			return value;
		}

		public T RawGetValue() {
			return value;
		}



		public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory) {
			// The factory may hand back a different span instance, so the callback replaces the
			// field rather than keeping the old reference.
			sharedComponentFactory.Get(validitySpan, span => validitySpan = span);
			return this;
		}

		public void RemoveSessionOverrides() {
		}

		/// <summary>
		/// Sharing only swaps the validity span; the value itself is returned as it is and the same
		/// object is returned.
		/// </summary>
		public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory) {
			sharedComponentFactory.Get(validitySpan, span => validitySpan = span);
			return this;
		}
	}
}
