using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// Describes the caching behavior of a worker item.
	/// </summary>
	[ApiVersion("3.0.0")]
	public abstract class CachingBehavior
	{
		/// <summary>
		/// An internal constructor keeps the set of behaviors to the three shown.
		/// </summary>
		internal CachingBehavior()
		{
		}

		/// <summary>
		/// The worker item is not cached and not shared with other workers.
		/// </summary>
		[ApiVersion("3.0.0")]
		public static CachingBehavior None { get; } = new NoCachingBehavior();

		/// <summary>
		/// The worker item is cached on a global level and shared between all active users.
		/// </summary>
		[ApiVersion("3.0.0")]
		public static CachingBehavior Global { get; } = new GlobalCachingBehavior();

		/// <summary>
		/// The worker item is cached on user level and shared for all views and edits for a user.
		/// </summary>
		[ApiVersion("3.0.0")]
		public static CachingBehavior User { get; } = new UserCachingBehavior();

		/// <summary>
		/// Compares by reference, so only the None singleton disables caching.
		/// </summary>
		internal bool IsCachingEnabled => this != None;
	}
}
