namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Represents a method that will be called when a data
    /// function completes its execution.
    /// </summary>
    /// <param name="completedSuccessfully">
    /// True if the data function completed its execution
    /// successfully.
    /// </param>
    [Elteno.Dxp.Internal.ApiVersion("3.1.0")]
    public delegate void DataFunctionCompletionCallback(bool completedSuccessfully);
}
