namespace Elteno.Dxp.Application.SearchCommands
{
  /// <summary>
  /// The prompt model asked when a tag is attached to marked rows of which some already carry
  /// other tags: whether the tag goes on all the marked rows or only on the untagged ones.
  /// </summary>
  internal sealed class AttachTagModel
  {
    /// <summary>
    /// Gets or sets whether the tag is attached to all marked rows.
    /// </summary>
    public bool AttachToAllRows { get; set; }
  }
}
