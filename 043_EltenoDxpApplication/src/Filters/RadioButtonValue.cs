using System;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Represents the value for a radio button filter.
	/// </summary>
	/// <remarks>
	/// The value includes all the information needed to draw the item in the user
	/// interface, as well as filtering itself.
	/// </remarks>
	/// <seealso cref="RadioButtonFilter.Values"/>
	[Obsolete("This class is not used."), EditorBrowsable(EditorBrowsableState.Never), ApiVersion("2.0")]
	public sealed class RadioButtonValue
	{
		private object value;
		private string name;
		/// <summary>
		/// True when other interactive filters have greyed this value out.
		/// </summary>
		private bool deselectedByOther;

		/// <summary>
		/// Constructor.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal RadioButtonValue(object value, string name, bool deselectedByOther)
		{
			this.value = value;
			this.name = name;
			this.deselectedByOther = deselectedByOther;
		}

		/// <summary>
		/// Gets the value of this radio button.
		/// </summary>
		[ApiVersion("2.0"), Obsolete("This property is not used."), EditorBrowsable(EditorBrowsableState.Never)]
		public object Value
		{
			[ApiVersion("2.0")]
			get { return value; }
		}

		/// <summary>
		/// Gets if the radio button has been greyed out due to the settings of other
		/// interactive graphical filters.
		/// </summary>
		internal bool DeselectedByOther
		{
			get { return deselectedByOther; }
		}

		/// <summary>
		/// The name of the radio button.
		/// </summary>
		internal string Name
		{
			get { return name; }
		}
	}
}
