namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// Shows the progress of the installation: a bar advanced step by step with the name of the
    /// module being installed, and a window on whose thread work that touches the user interface runs.
    /// </summary>
    internal interface IProgressable
    {
        /// <summary>
        /// The window that dialogs shown during the installation belong to.
        /// </summary>
        object Window { get; }

        /// <summary>
        /// Runs <paramref name="invocation"/> on the window's thread and waits for it.
        /// </summary>
        void Invoke(InvokeDelegate invocation);

        /// <summary>
        /// Starts over for <paramref name="taskCount"/> steps.
        /// </summary>
        void InitializeProgress(int taskCount);

        /// <summary>
        /// Shows that <paramref name="moduleName"/> is being installed (nothing when empty) and
        /// advances the bar to <paramref name="nextEndPosition"/>.
        /// </summary>
        void ReportProgress(string moduleName, float nextEndPosition);

        /// <summary>
        /// Moves the bar back to <paramref name="position"/> when a step is tried again.
        /// </summary>
        void BackProgressOneStep(float position);

        /// <summary>
        /// Fills the bar: the installation is done.
        /// </summary>
        void EndProgress();
    }
}
