using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	/// <summary>
	/// Represents a trigger that has unfolded.
	/// </summary>
	/// <typeparam name="TTarget">An object that implements <see cref="ITriggerTarget"/> and may be a target of triggers.</typeparam>
	[DoNotUseOutsideAssembly]
	sealed internal class UnfoldedTrigger<TTarget>
	{
		/// <summary>
		/// Immutable record of one trigger together with the unfold entry and target it was
		/// unfolded for.
		/// </summary>
		private readonly Trigger trigger;
		private readonly UnfoldEntry unfoldEntry;
		private readonly TTarget target;

		public UnfoldedTrigger(Trigger trigger, UnfoldEntry unfoldEntry, TTarget target)
		{
			this.trigger = trigger;
			this.unfoldEntry = unfoldEntry;
			this.target = target;
		}

		public Trigger Trigger
		{
			get
			{
				return this.trigger;
			}
		}

		public UnfoldEntry UnfoldEntry
		{
			get
			{
				return this.unfoldEntry;
			}
		}

		public TTarget Target
		{
			get
			{
				return this.target;
			}
		}
	}
}
