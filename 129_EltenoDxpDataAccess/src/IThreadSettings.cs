/*
 * Thread settings that run a given Action through ImpersonateWithNoCheck.
 */
using System;

namespace Elteno.Dxp.Data.Access {
	internal interface IThreadSettings {
		void ImpersonateWithNoCheck(Action action);
	}
}
