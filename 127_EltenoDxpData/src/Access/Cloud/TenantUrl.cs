/*
 * Delegate that supplies a tenant URI on demand, so the value is read at call time and not
 * captured once.
 */
using System;

namespace Elteno.Dxp.Data.Access.Cloud
{
	internal delegate Uri TenantUrl();
}
