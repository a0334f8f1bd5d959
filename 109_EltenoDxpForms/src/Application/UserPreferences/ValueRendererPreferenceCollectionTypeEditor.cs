using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using System.Windows.Forms.Design;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Class for editing <see cref="ValueRendererPreferenceCollection"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ValueRendererPreferenceCollectionTypeEditor : UITypeEditor
	{
		/// <summary>
		/// Creates a value renderer preference collection type editor.
		/// </summary>
		public ValueRendererPreferenceCollectionTypeEditor()
		{
		}

		/// <summary>
		/// Creates a value renderer preference collection type editor.
		/// Only needed for registration; always throws.
		/// </summary>
		/// <param name="collection">Never used in this case.</param>
		public ValueRendererPreferenceCollectionTypeEditor(ValueRendererPreferenceCollection collection)
		{
			throw new NotSupportedException("This constructor is only needed in order to register with the ViewRegistry.");
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal only for a writable property with a context. Otherwise the base style applies,
			// which offers no editor.
			if (context != null && !context.PropertyDescriptor.IsReadOnly)
			{
				return UITypeEditorEditStyle.Modal;
			}
			else
			{
				return base.GetEditStyle(context);
			}
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Requires an exact type match: other types, including subclasses, are returned
			// untouched.
			if (value != null && value.GetType() != typeof(ValueRendererPreferenceCollection))
			{
				return value;
			}

			if (provider != null)
			{
				ValueRendererPreferenceCollection collection;

				// A null value opens the dialog on an empty collection.
				if (value == null)
				{
					collection = new ValueRendererPreferenceCollection();
				}
				else
				{
					// Get a copy of the raw preferences so that the changes are not applied on the original objects.
					collection = new ValueRendererPreferenceCollection((ValueRendererPreferenceCollection)value);
				}

				using (ValueRenderersDialog dlg = new ValueRenderersDialog(collection))
				{
					if (provider.GetService<IWindowsFormsEditorService>().ShowDialog(dlg) == DialogResult.OK)
					{
						// Only OK returns the edited copy. Cancel or a missing provider falls
						// through to the base, which returns the original value.
						return collection;
					}
				}
			}

			return base.EditValue(context, provider, value);
		}
	}
}
