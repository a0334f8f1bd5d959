using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// A control showing a "tip" that can be clicked. The control is instrinsically a <see cref="Label"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class TipLinkControl : Label
	{
		private string _tipText;
		private string _clickHintText;
        private EventHandler _autoResetClick;
        private EventHandler _uniqueClick;

		/// <summary>
		/// Initializes a new instance of the <see cref="TipLinkControl"/> class.
		/// </summary>
		public TipLinkControl()
		{
			InitializeComponent();
			// Shows the control's Name as the tip until TipText is set.
			TipText = this.Name;
		}

		/// <summary>
		/// Gets or sets the Text. The displayed text is normally composed
		/// from <see cref="TipText"/> and <see cref="ClickHintText"/>.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

		/// <summary>
		/// Gets or sets the tip text.
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		public string TipText
		{
			get
			{
				return _tipText;
			}
			set
			{
				if (_tipText != value)
				{
					_tipText = value;
					UpdateText();
				}
			}
		}

		/// <summary>
		/// Gets or sets the click hint text, which is displayed
		/// after <see cref="TipText"/>.
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		public string ClickHintText
		{
			get
			{
				return _clickHintText;
			}
			set
			{
				if (_clickHintText != value)
				{
					_clickHintText = value;
					UpdateText();
				}
			}
		}

		/// <summary>
		/// Gets or sets the handler that is only called once, unless the control
		/// is clicked multiple times before the handler was removed.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
        public EventHandler AutoResetClick
		{
			get { return _autoResetClick; }
			set
			{
				_autoResetClick = value;
				// Any unique handler is dropped, so OnClick runs only this handler, once, on the
				// auto-reset path, and then clears it.
				_uniqueClick = null;
			}
		}

		/// <summary>
		/// Gets or sets the handler that is called only once throughout the life of the control.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
        public EventHandler UniqueClick
		{
			get { return _uniqueClick; }
			set
			{
				_autoResetClick = value;
				_uniqueClick = value; // Special case: starting from seemingly nothig, click handler should be called once.
			}
		}

		/// <summary>
		/// Raised when clicked.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);

            EventHandler defaultClickHandler = _autoResetClick;
			// When both fields hold the same handler, this call is skipped so the handler is not
			// run twice.
			if (_uniqueClick != null && _uniqueClick != _autoResetClick)
			{
				_uniqueClick(this, EventArgs.Empty);
			}

			if (defaultClickHandler != null)
			{
				defaultClickHandler(this, EventArgs.Empty);

				// Clear the link if the handler remains unchanged
				if (defaultClickHandler.Equals(_autoResetClick))
				{
					_autoResetClick = null;
				}
			}
		}

		private void UpdateText()
		{
			if (!string.IsNullOrEmpty(_clickHintText))
			{
				Text = _tipText + " " + _clickHintText;
			}
			else
			{
				Text = _tipText ?? "";
			}
		}
	}
}
