using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	/// <summary>
	/// A key which can be used to represent if a specific declarer has been inserted for a specific trigger target.
	/// </summary>
	/// <typeparam name="TNode">The base element of the document model.</typeparam>
	/// <typeparam name="TTarget">An object that implements <see cref="ITriggerTarget"/> and may be a target of triggers.</typeparam>
	[DoNotUseOutsideAssembly]
	internal class UnfoldKey<TTarget, TNode> where TTarget : ITriggerTarget
	{
		/// <summary>
		/// Equality and hashing use both fields, so the same target with two different declarers
		/// gives two separate keys.
		/// </summary>
		private readonly TTarget target;
		private readonly ReferenceTriggerDeclarer<TNode> declarer;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="target">The target of the declarer.</param>
		/// <param name="declarer">The declarer.</param>
		public UnfoldKey(TTarget target, ReferenceTriggerDeclarer<TNode> declarer)
		{
			this.target = target;
			this.declarer = declarer;
		}

		/// <summary>
		/// The target of the trigger.
		/// </summary>
		public TTarget Target
		{
			get { return target; }
		}

		/// <summary>
		/// The declarer of the trigger.
		/// </summary>
		public ReferenceTriggerDeclarer<TNode> Declarer
		{
			get { return declarer; }
		}

		/// <summary>
		/// Determines whether two instances are equal.
		/// </summary>
		/// <param name="obj">The object to compare with the current instance.</param>
		/// <returns><b>true</b> if the objects are equal, otherwise <b>false</b>.</returns>
		public override bool Equals(object obj)
		{
			var other = obj as UnfoldKey<TTarget, TNode>;
			// object.Equals tolerates a null field on either side, while GetHashCode below
			// dereferences both fields, so a key with a null target or declarer cannot be hashed.
			return other != null
				&& object.Equals(target, other.target)
				&& object.Equals(declarer, other.declarer);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current instance.</returns>
		public override int GetHashCode()
		{
			unchecked
			{
				// The hash seeds with 23*37 and folds target then declarer by multiplying by 37;
				// unchecked lets the arithmetic wrap instead of throwing on overflow.
				int code = 23 * 37;
				code = (code + target.GetHashCode()) * 37 + declarer.GetHashCode();
				return code;
			}
		}
	}
}
