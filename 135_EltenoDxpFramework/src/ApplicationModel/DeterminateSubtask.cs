using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
  /// <summary>
  /// Describes a sub-part of the progress of a progress operation that has a known maximum for the number of steps to perform.
  /// </summary>
  internal class DeterminateSubtask : IncrementalSubtask
  {
    private readonly DeterminateProgressFormatter progressFormatter;
    private readonly long totalSteps;

    internal DeterminateSubtask(string title, DeterminateProgressFormatter progressFormatter, long totalSteps) : base(title)
    {
      this.progressFormatter = progressFormatter;
      this.totalSteps = totalSteps;
    }

    #region Overrides of Subtask

    /// <summary>
    /// The current progress description of this subtask.
    /// </summary>
    public override string ProgressDescription
    {
      // Formatting is delegated, so the text always reflects the current completed count against
      // the fixed total.
      get { return this.progressFormatter.FormatProgress(this.CompletedSteps, this.totalSteps); }
    }

    #endregion

    /// <summary>
    /// The progress of the subtask in %.
    /// </summary>
    public int ProgressPercentage
    {
      // Zero total steps gives 0% instead of dividing by zero; the result is clamped to 0..100,
      // e.g. 3 of 4 steps gives 75.
      get { return this.totalSteps == 0 ? 0 : Math.Min(100, Math.Max(0, (int)((100*this.CompletedSteps)/this.totalSteps))); }
    }
  }
}
