namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// Work handed to the progress window's thread.
    /// </summary>
    internal delegate void InvokeDelegate();
}
