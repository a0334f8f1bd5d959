using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// The content of a settings prompt. A <see cref="PromptForm"/> hosts it with OK and Cancel
	/// buttons: OK is enabled while IsValid is true and closes the prompt when Ok accepts.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PromptControl : UserControl
	{
		private bool isValid = true;

		/// <summary>
		/// Raised when IsValid changes.
		/// </summary>
		public event EventHandler IsValidChanged;

		/// <summary>
		/// Gets or sets the title of the hosting prompt.
		/// </summary>
		[DefaultValue(null)]
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the help topic of the prompt, or null when it has none.
		/// </summary>
		[DefaultValue(null)]
		public string TopicId { get; set; }

		/// <summary>
		/// Gets or sets whether the current settings can be accepted.
		/// </summary>
		[DefaultValue(true)]
		public bool IsValid
		{
			get { return isValid; }
			set
			{
				if (isValid != value)
				{
					isValid = value;
					IsValidChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Applies the settings when OK is pressed; returning false keeps the prompt open.
		/// </summary>
		public virtual bool Ok()
		{
			return true;
		}

		/// <summary>
		/// Called when the prompt is cancelled.
		/// </summary>
		public virtual void Cancel()
		{
		}

		/// <summary>
		/// Called as the hosting prompt loads; returning true closes it at once (for example
		/// when there is nothing to set, after telling the user).
		/// </summary>
		public virtual bool CancelLoad(PromptForm parent)
		{
			return false;
		}
	}
}
