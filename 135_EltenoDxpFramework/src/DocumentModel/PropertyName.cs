using System;
using System.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// The name of a property of a <see cref="DocumentNode"/>. Property names are created once, as
	/// static fields of the node's <see cref="DocumentNode.PropertyNames"/> class, and identify the
	/// property by its name string: two property names with the same name are equal, so a name that
	/// comes back from serialization finds the same property.
	/// </summary>
	[ApiVersion("2.0")]
	[Serializable]
	public class PropertyName : IPropertyNameInternals
	{
		private static int runtimeConstantCount;

		private readonly string name;

		/// <summary>
		/// Creates a property name with the given name.
		/// </summary>
		internal PropertyName(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			this.name = name;
		}

		/// <summary>
		/// Gets the internals (the name string) of this property name.
		/// </summary>
		internal IPropertyNameInternals Internals
		{
			get
			{
				return this;
			}
		}

		string IPropertyNameInternals.Name
		{
			get
			{
				return this.name;
			}
		}

		/// <summary>
		/// Creates a property name used by the DocumentNode API.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static PropertyName InternalCreatePropertyName(string name)
		{
			return new PropertyName(name);
		}

		/// <summary>
		/// Creates the name of the runtime property behind a <see cref="RuntimeConstant{T}"/>. Each
		/// call gives a name of its own, so several constants on one node do not collide.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static PropertyName InternalCreateRuntimeConstantPropertyName()
		{
			int number = Interlocked.Increment(ref runtimeConstantCount);
			return new PropertyName("RuntimeConstant#" + number.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Two property names are equal when they are of the same type and have the same name.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			PropertyName other = obj as PropertyName;
			return other != null && other.GetType() == this.GetType() && string.Equals(other.name, this.name, StringComparison.Ordinal);
		}

		/// <summary>
		/// Gets a hash code from the name.
		/// </summary>
		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(this.name);
		}

		/// <summary>
		/// Returns the name.
		/// </summary>
		public override string ToString()
		{
			return this.name;
		}
	}
}
