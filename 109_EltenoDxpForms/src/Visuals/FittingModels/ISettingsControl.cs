/*
 * A settings control that raises an event when its validity changes and applies its changes on
 * request.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
	[DoNotUseOutsideAssembly]
	internal interface ISettingsControl
	{
		event EventHandler SettingsValidChanged;
		bool SettingsValid
		{
			get;
		}

		void ApplyChanges();
	}
}
