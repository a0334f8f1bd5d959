/*
 * Records adapter ids under a lock, so AddNotifiedId returns true only the first time a given id
 * is added.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
	internal class NotificationStateService
	{
		private readonly HashSet<Guid> notifiedAdapterIds = new HashSet<Guid>();

		public bool AddNotifiedId(Guid id)
		{
			lock (this)
			{
				return notifiedAdapterIds.Add(id);
			}
		}
	}
}
