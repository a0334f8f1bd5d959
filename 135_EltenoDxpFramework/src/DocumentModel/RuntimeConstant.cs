using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Class for creating readonly, immutable properties which doesn't depend on any <see cref="PropertyTrigger"/>. Such properties,
	/// which AreEqual defaults to <c>ReferenceEqual</c>, only change by changing <see cref="DocumentNode"/>.
	/// <para>
	/// These properties are ignored in document upgrading.
	/// </para>
	/// <para>
	/// Interface stability: Any changes to this class
	/// require approval from the Interface Stability Group.
	/// _Note: Because the class is generic, changes to immutability qualifiers
	/// are treated as changes to interface._
	/// </para>
	/// </summary>
	/// <typeparam name="T">the type of value the runtime constant holds</typeparam>
	[Elteno.Dxp.Internal.ApiVersion("2.0")]
	[Elteno.Dxp.Shared.ActionModsApi("2.0",
   Elteno.Dxp.Shared.ActionModsApproval.NotApproved,
	Elteno.Dxp.Shared.ActionModCapability.None,
  approvalInfo: "Extension APIs are not applicable to scripting.")]
	[Immutable]
	public sealed class RuntimeConstant<T> {

		internal const string PropertyNamePrefix = "$RuntimeConstant-";

		/// <summary>
		/// The value is wrapped so the runtime property can dispose it when it is released, and it
		/// is computed only when first read.
		/// </summary>
		private readonly RuntimeProperty<DisposableRuntimePropertyValueWrapper<T>> runtimeProperty;

		#region Methods

		/// <summary>
		/// Creates a RuntimeConstant of the specified type.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal RuntimeConstant(DocumentNode node, PropertyComputer<T> propertyComputer) {
			// NeverTrigger means the computed value is never invalidated by property changes; it
			// lasts as long as the runtime property keeps it.
			runtimeProperty = new RuntimeProperty<DisposableRuntimePropertyValueWrapper<T>>(node,
																PropertyName.InternalCreateRuntimeConstantPropertyName(), delegate { return Trigger.NeverTrigger; },
																delegate { return new DisposableRuntimePropertyValueWrapper<T>(propertyComputer()); });
		}

		#endregion

		#region Properties

		[DoNotUseOutsideAssembly]
		internal INotPersistedProperty RuntimeProperty {
			get { return runtimeProperty; }
		}

		/// <summary>
		/// Gets the value of the runtime constant.
		/// </summary>
		[Elteno.Dxp.Internal.ApiVersion("2.0")]
		public T Value {
			[Elteno.Dxp.Internal.ApiVersion("2.0")]
			[Elteno.Dxp.Shared.ActionModsApi("2.0",
	Elteno.Dxp.Shared.ActionModsApproval.NotApproved,
	Elteno.Dxp.Shared.ActionModCapability.None,
	approvalInfo: "Extension APIs are not applicable to scripting.")]
			get { return runtimeProperty.Value.Value; }
		}

		#endregion
	}
}
