using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// Creates the dialog that prompts the user for a prompt model.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class ViewRegistryExtensions
	{
		/// <summary>
		/// Creates the <see cref="Form"/> registered for <paramref name="modelType"/>; when only a
		/// <see cref="PromptControl"/> is registered, that control is shown in a <see cref="PromptForm"/>.
		/// </summary>
		/// <returns>The dialog, or null when neither a form nor a prompt control is registered.</returns>
		public static Form CreatePromptView(this ViewRegistry viewRegistry, object promptModel, Type modelType)
		{
			Form form = viewRegistry.CreateView<Form>(promptModel, modelType);
			if (form != null)
			{
				return form;
			}

			PromptControl promptControl = viewRegistry.CreateView<PromptControl>(promptModel, modelType);
			return promptControl == null ? null : new PromptForm(promptControl);
		}
	}
}
