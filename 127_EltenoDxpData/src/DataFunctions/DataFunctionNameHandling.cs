namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Determines how data function and package names are adapted to the R runtime.
    /// </summary>
    /// <see cref="IFunctionExecutionService.ExecuteFunction(DataFunctionDefinition, DataFunctionInvocation)"/>
    /// <see cref="ScriptTransformation.NameHandling"/>
    [Elteno.Dxp.Internal.ApiVersion("3.2.0")]
    public enum DataFunctionNameHandling
    {
        /// <summary>
        /// Non-alphanumeric characters in the names are escaped and replaced with special
        /// characters that can be used in R language identifiers. When needed, additional
        /// characters, such as a dot, are automatically added as prefixes to avoid conflicts.
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("3.2.0")]
        EscapeNonAlphanumericCharacters,

        /// <summary>
        /// Names are not modified.
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("3.2.0")]
        None
    }      
}
