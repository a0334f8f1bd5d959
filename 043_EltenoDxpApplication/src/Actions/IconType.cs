using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// The icon shown for an external action. Each member maps to a 16x16 SVG in
	/// <see cref="ExternalAction.ActionIcon.IconTypeToSvg"/>; the UI lists them in this order.
	/// </summary>
	[PersistenceVersion(58, 0)]
	[Serializable]
	internal enum IconType
	{
		/// <summary>The generic action icon.</summary>
		Action,
		/// <summary>A plus in a circle.</summary>
		AddCircle,
		/// <summary>An envelope.</summary>
		Email,
		/// <summary>An external link.</summary>
		ExternalLink,
		/// <summary>Save.</summary>
		Save,
		/// <summary>Download.</summary>
		Download,
		/// <summary>Share.</summary>
		Share,
		/// <summary>A flag.</summary>
		Flag,
		/// <summary>Attention.</summary>
		Attention,
		/// <summary>A comment bubble.</summary>
		Comment,
		/// <summary>Refresh.</summary>
		Refresh,
		/// <summary>A cloud.</summary>
		Cloud,
		/// <summary>Schedule.</summary>
		Schedule,
		/// <summary>Help.</summary>
		Help,
		/// <summary>Browse.</summary>
		Browse,
		/// <summary>Play.</summary>
		Play,
		/// <summary>Pause.</summary>
		Paus,
		/// <summary>Home.</summary>
		Home,
		/// <summary>Show.</summary>
		Show,
		/// <summary>Hide.</summary>
		Hide,
		/// <summary>Tags.</summary>
		Tag,
		/// <summary>A closed lock.</summary>
		Lock,
		/// <summary>A trash can.</summary>
		Thrash,
		/// <summary>Edit.</summary>
		Edit,
		/// <summary>A clock.</summary>
		Time,
		/// <summary>A pin.</summary>
		Pin,
		/// <summary>Favorite.</summary>
		Favorite,
		/// <summary>A bell.</summary>
		Notification,
		/// <summary>Close.</summary>
		Close,
		/// <summary>A check mark.</summary>
		Check,
		/// <summary>A heart.</summary>
		Heart,
		/// <summary>Thumb up.</summary>
		ThumbUp,
		/// <summary>Thumb down.</summary>
		ThumbDown,
		/// <summary>An open lock.</summary>
		Unlock,
		/// <summary>Export.</summary>
		Export
	}
}
