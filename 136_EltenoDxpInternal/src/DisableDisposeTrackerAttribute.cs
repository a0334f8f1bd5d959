/*
 * Class-only serializable attribute carrying an optional free-text justification string.
 */
using System;

namespace Elteno.Dxp.Internal
{
	[Serializable]
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class DisableDisposeTrackerAttribute : Attribute
	{
		/// <summary>
		/// Stays null unless set in the attribute usage.
		/// </summary>
		public string Justification
		{
			get;
			set;
		}
	}
}
