/*
 * Defines a property whose value is computed from, and can be written back to, an owning node
 * through stateless delegates. The generic form holds a getter, an optional setter and a
 * dependency declarer, and counts as read-only exactly when no setter was given.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataProperties
{
	[DoNotUseOutsideAssembly]
	internal abstract class DataPropertyOverride
	{
		public abstract StatelessDependencyDeclarer DependencyDeclarer { get; }
		public abstract bool IsReadOnly { get; }
		public abstract object GetValue(string propertyName, DocumentNode owner);
		public abstract void SetValue(string propertyName, object value, DocumentNode owner);
	}

	[DoNotUseOutsideAssembly]
	internal sealed class DataPropertyOverride<T> : DataPropertyOverride
	{
		private readonly StatelessPropertyComputer<T> getter;
		private readonly StatelessDependencyDeclarer dependencyDeclarer;
		private readonly StatelessNodeUpdater<T> setter;

		public DataPropertyOverride(StatelessPropertyComputer<T> getter, StatelessDependencyDeclarer dependencyDeclarer)
			: this(getter, null, dependencyDeclarer)
		{
		}

		public DataPropertyOverride(StatelessPropertyComputer<T> getter, StatelessNodeUpdater<T> setter, StatelessDependencyDeclarer dependencyDeclarer)
		{
			this.getter = getter;
			this.setter = setter;
			this.dependencyDeclarer = dependencyDeclarer;
		}

		public override StatelessDependencyDeclarer DependencyDeclarer
		{
			get { return this.dependencyDeclarer; }
		}

		public override bool IsReadOnly
		{
			get { return this.setter == null; }
		}

		/// <summary>
		/// The property name is not used; one instance serves one property.
		/// </summary>
		public override object GetValue(string propertyName, DocumentNode owner)
		{
			return this.getter(owner);
		}

		public override void SetValue(string propertyName, object value, DocumentNode owner)
		{
			// Callers should check IsReadOnly first, because without a setter this call fails, and
			// a value that is not a T makes the cast throw.
			this.setter((T)value, owner);
		}
	}
}
