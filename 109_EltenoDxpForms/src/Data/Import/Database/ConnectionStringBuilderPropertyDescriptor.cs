/*
 * Exposes one named key of a DbConnectionStringBuilder as a PropertyDescriptor, so that a property
 * grid reads and writes that key directly in the builder. The component argument passed to
 * GetValue and SetValue is ignored. A key whose name contains "Password" or "password" gets an
 * extra PasswordPropertyTextAttribute, so the grid masks its value.
 */
using System;
using System.ComponentModel;
using System.Data.Common;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Data.Import.Database {
	/// <summary>
	/// An adapter class that makes it possible to display a ConnectionStringBuilder's properties in a PropertyGrid.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConnectionStringBuilderPropertyDescriptor : PropertyDescriptor {
		private DbConnectionStringBuilder dbConnectionStringBuilder;
		private string propertyName;

		internal ConnectionStringBuilderPropertyDescriptor(DbConnectionStringBuilder d, string propertyName) : base(propertyName, null) {
			dbConnectionStringBuilder = d;
			this.propertyName = propertyName;
		}

		public override Type PropertyType {
			// The type comes from the value the builder currently holds for the key, not from a
			// declared type, so it follows whatever object the indexer returns.
			get { return dbConnectionStringBuilder[propertyName].GetType(); }
		}

		public override void SetValue(object component, object value) {
			dbConnectionStringBuilder[propertyName] = value;
		}

		public override Object GetValue(object component) {
			return dbConnectionStringBuilder[propertyName];
		}

		public override Boolean IsReadOnly {
			get { return false; }
		}

		public override Type ComponentType {
			get { return null; }
		}

		public override Boolean CanResetValue(Object component) {
			return false;
		}

		public override void ResetValue(Object component) {
		}

		public override bool ShouldSerializeValue(Object component) {
			return false;
		}

		protected override Attribute[] AttributeArray {
			get {
				// Only these two spellings are tested, so a key such as "Pwd" gets no masking.
				if (propertyName.ContainsOrdinal("Password") || propertyName.ContainsOrdinal("password")) {
					// Editing as PasswordChar makes each character of the property content change into '*'
					// when not in focus.
					int count = base.AttributeArray.Length;
					// The inherited attributes are copied into an array one slot longer and the
					// masking attribute fills the last slot; with 3 base attributes the result has
					// 4.
					Attribute[] array = new Attribute[count + 1];
					for (int i = 0; i < count; i++) {
						array[i] = base.AttributeArray[i];
					}

					array[count] = new PasswordPropertyTextAttribute(true);

					return array;
				}
				else
					return base.AttributeArray;
			}
			set {
				base.AttributeArray = value;
			}
		}
	}
}
