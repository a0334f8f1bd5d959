using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	/// <summary>
	/// A trigger complex owned by a shared object
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedUnfoldEntry : UnfoldEntry
	{
		/// <summary>
		/// Constructor for the <see cref="SharedUnfoldEntry"/> class.
		/// </summary>
		/// <param name="unfoldEntry">the entry to derive from.</param>
		/// <param name="sharedComponentFactory">the factory for managing the shared components</param>
		public SharedUnfoldEntry(UnfoldEntry unfoldEntry, SharedComponentFactory sharedComponentFactory)
			: base(unfoldEntry, sharedComponentFactory)
		{
		}

		/// <summary>
		/// Gets or sets the value of Trigger
		/// </summary>
		protected override Trigger Trigger
		{
			get
			{
				Trigger value;

				// A value set in the current session wins. Otherwise the value captured when
				// sharing is used.
				if (SessionOverrides.CurrentOverrides.TryGetUnfoldEntryTrigger(this, out value))
				{
					return value;
				}

				return base.Trigger;
			}

			set
			{
				// Writes reach the current session only. The shared base field stays as
				// constructed.
				SessionOverrides.CurrentOverrides.SetUnfoldEntryTrigger(this, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of OccurenceCount
		/// </summary>
		protected override int OccurenceCount
		{
			get
			{
				int value;

				// A session value of zero is still returned instead of the base count.
				if (SessionOverrides.CurrentOverrides.TryGetUnfoldEntryOccurenceCount(this, out value))
				{
					return value;
				}

				return base.OccurenceCount;
			}
			set
			{
				SessionOverrides.CurrentOverrides.SetUnfoldEntryOccurenceCount(this, value);
			}
		}

		/// <summary>
		/// Returns an unshared copy of this state.
		/// </summary>
		/// <param name="sharedComponentFactory">the shared component factory to manage the component</param>
		/// <returns>returns a unshared copy of this state</returns>
		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// The copy takes the base fields, not the current session's overrides.
			return new UnfoldEntry(this, sharedComponentFactory);
		}

	}
}
