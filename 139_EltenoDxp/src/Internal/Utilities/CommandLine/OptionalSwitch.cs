namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
    /// <summary>
    /// A switch that is optional in commandline.
    /// </summary>
    internal class OptionalSwitch : Switch
    {
        /// <summary>
        /// Passes isOptional true, so Usage wraps this switch in square brackets.
        /// </summary>
        internal OptionalSwitch(string switchName, string description, Arguments arguments) : base(switchName, description, arguments, true) { }

        /// <summary>
        /// Constructs a switch with no arguments.
        /// </summary>
        internal OptionalSwitch(string switchName, string description) : base(switchName, description, new NoArgument(), true) { }
    }
}
