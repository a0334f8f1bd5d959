/*
 * A step-counting subtask with no known total, whose progress text is whatever the supplied
 * formatter makes of the steps completed so far.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	[DoNotUseOutsideAssembly]
	internal class IndeterminateSubtask : IncrementalSubtask
	{
		private readonly IndeterminateProgressFormatter progressFormatter;

		internal IndeterminateSubtask(string title, IndeterminateProgressFormatter progressFormatter) : base(title)
		{
			this.progressFormatter = progressFormatter;
		}
	
		public override string ProgressDescription
		{
			get
			{
				return progressFormatter.FormatProgress(CompletedSteps);
			}
		}
	}
}
