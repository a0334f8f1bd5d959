using System;
using System.Collections.Generic;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Salesforce
{
	/// <summary>
	/// Blocking mutex based on user logins that should be acquired before making any service calls for a user.
	///
	/// Normal mutexes will give rise to asynchronous await execution issues because they are bound to threads rather than
	/// execution contexts.
	/// </summary>
	internal sealed class SalesforceUserMutex : IDisposable
	{
		/// <summary>
		/// Lock objects are never removed, so one entry stays per distinct user name
		/// (case-insensitive) for the process lifetime.
		/// </summary>
		private static readonly Dictionary<string, object> UserLockFactory = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		private readonly string user;

		public SalesforceUserMutex(string user)
		{
			this.user = user;
			AcquireLock(user);
		}

		public void Dispose()
		{
			ReleaseLock(user);
		}

		private static void AcquireLock(string user)
		{
			object userLock;
			lock (UserLockFactory)
			{
				if (!UserLockFactory.ContainsKey(user))
				{
					UserLockFactory[user] = new object();
				}

				userLock = UserLockFactory[user];
			}

			// Entered outside the dictionary lock so waiting on one user does not block other
			// users.
			Monitor.Enter(userLock);
		}

		private static void ReleaseLock(string user)
		{
			object userLock;
			lock (UserLockFactory)
				userLock = UserLockFactory[user];

			// Must run on the thread that entered the monitor, or Monitor.Exit throws.
			Monitor.Exit(userLock);
		}
	}
}
