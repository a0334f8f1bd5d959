using System;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
	/// <summary>
	/// Indicates that the value of marked element could be <c>null</c> sometimes,
	/// so checking for <c>null</c> is required before its usage.
	/// </summary>
	/// <example><code>
	/// [CanBeNull] object Test() { return null; }
	/// void UseTest() {
	///   var p = Test();
	///   var s = p.ToString(); // Warning: Possible 'System.NullReferenceException'
	/// }
	/// </code></example>
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("RELEASE")]
	[AttributeUsage(
		AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter
		| AttributeTargets.Delegate,
		AllowMultiple = false,
		Inherited = true)]
	[EltenoInternal]
	public sealed class CanBeNullAttribute : Attribute {
		public CanBeNullAttribute() {}
	}

	/// <summary>
	/// Indicates a condition on the marked parameter of an assertion method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	internal sealed class AssertionConditionAttribute : Attribute {
		/// <summary>
		/// The condition type is fixed at construction. The property setter is private, so it
		/// cannot change afterwards.
		/// </summary>
		public AssertionConditionAttribute(AssertionConditionType conditionType) {
			ConditionType = conditionType;
		}

		/// <summary>
		/// Gets the condition type.
		/// </summary>
		public AssertionConditionType ConditionType {
			get;
			private set;
		}
	}

	/// <summary>
	/// Specifies assertion type.
	/// </summary>
	internal enum AssertionConditionType {
		IS_TRUE,
		IS_FALSE,
		IS_NULL,
		IS_NOT_NULL,
	}


	/// <summary>
	/// Indicates whether the marked element is required to be localized.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	internal sealed class LocalizationRequiredAttribute : Attribute {
		public LocalizationRequiredAttribute(bool required) {
			Required = required;
		}

		public bool Required {
			get;
			set;
		}

		// ReSharper disable once CSharpWarnings::CS0659
		public override bool Equals(object obj) {
			var attribute = obj as LocalizationRequiredAttribute;
			return attribute != null && attribute.Required == Required;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	} 

	/// <summary>
	/// Indicates that the marked method is an assertion method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	internal sealed class AssertionMethodAttribute : Attribute {}

	/// <summary>
	/// Indicates that method should be used instead of the equality operator.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
	internal sealed class CannotApplyEqualityOperatorAttribute : Attribute {}

	/// <summary>
	/// Indicates that the parameter should be "instantly" handled
	/// when the method returns. So there is no needs to capture its
	/// value. Typical example is the data temporarily exposed via the
	/// parameter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
	internal sealed class InstantHandleAttribute : Attribute {}

	/// <summary>
	/// Indicates that the marked parameter receives the name of another parameter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	internal sealed class InvokerParameterNameAttribute : Attribute {}
}
