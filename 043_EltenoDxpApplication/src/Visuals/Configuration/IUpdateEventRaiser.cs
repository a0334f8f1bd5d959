/*
 * Exposes UpdateEvent together with a public method for raising it.
 */
using System;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	interface IUpdateEventRaiser
	{
		event EventHandler UpdateEvent;

		void OnUpdateEvent(EventArgs e);
	}
}
