namespace Elteno.Dxp.Internal
{
	using System;

	/// <summary>
	/// Marks a class one of whose string properties always holds the same value, so its
	/// TypeScript type is that string literal.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	internal sealed class TypescriptConstantStringAttribute : Attribute
	{
		/// <summary>Creates a new TypescriptConstantString attribute.</summary>
		/// <param name="propertyName">The name of the property that holds the constant.</param>
		/// <param name="value">The constant value of that property.</param>
		public TypescriptConstantStringAttribute(string propertyName, string value)
		{
			this.PropertyName = propertyName;
			this.Value = value;
		}

		/// <summary>The name of the property that holds the constant.</summary>
		public string PropertyName { get; }

		/// <summary>The constant value of that property.</summary>
		public string Value { get; }
	}
}
