/*
 * Holds the outcome of a folder browse prompt: cancellation and path.
 */
namespace Elteno.Dxp.Framework.ApplicationModel
{
	internal sealed class FolderBrowsePromptDialogModel
	{
    public bool Cancelled { get; set; }
    public string SelectedPath { get; set; }
  }
}
