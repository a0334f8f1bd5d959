namespace Elteno.Dxp.Application
{
	/// <summary>
	/// How much of the command history of a crash dump is undone when it is opened.
	/// </summary>
	public enum OpenCrashDumpUndoOptions
	{
		/// <summary>
		/// The last command is undone.
		/// </summary>
		OneStepUndo,

		/// <summary>
		/// All commands are undone, back to the document as it was opened.
		/// </summary>
		UndoToBeginning
	}
}
