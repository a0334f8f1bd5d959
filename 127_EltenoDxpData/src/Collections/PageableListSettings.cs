using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Settings used when creating a PageableList.
	/// </summary>
	[ApiVersion("3.0.0")]
	public sealed class PageableListSettings
	{
		/// <summary>
		/// Defaults to false, so lists made from new settings reject indexer replacement unless
		/// this is set.
		/// </summary>
		private bool canReplaceValue;

		[ApiVersion("3.0.0")]
		public PageableListSettings()
		{
			canReplaceValue = false;
		}

		/// <summary>
		/// Gets or sets a value indicating whether values in the list can be replaced while it is writable.
		/// </summary>
		public bool CanReplaceValue
		{
			[ApiVersion("3.0.0")]
			get
			{
				return canReplaceValue;
			}

			[ApiVersion("3.0.0")]
			set
			{
				canReplaceValue = value;
			}
		}
	}
}
