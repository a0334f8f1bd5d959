namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
    /// <summary>
    /// A switch that is required in commandline.
    /// </summary>
    internal class RequiredSwitch : Switch
    {
        /// <summary>
        /// Passes isOptional false, so Usage shows this switch without brackets.
        /// </summary>
        internal RequiredSwitch(string switchName, string description, Arguments arguments) : base(switchName, description, arguments, false) { } 
    }
}
