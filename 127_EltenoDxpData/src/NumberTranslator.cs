namespace Elteno.Dxp.Data
{
    using System.Diagnostics.CodeAnalysis;
    using Internal;
    using Internal.Utilities;

    /// <summary>
    /// Number translator supporting basic number conversions, from integer to letter-based numbers.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "short")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
    internal static class NumberTranslator
    {
        /// <summary>
        /// All the available letters (0-9 not needed)
        /// </summary>
        private static string letters = "abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// This is the base of the numbering, 26.
        /// </summary>
        private static readonly int oneletter = letters.Length;

        /// <summary>
        /// Converts a given number to a lower case letters that represents the given number.
        /// </summary>
        /// <param name="number">the number to convert.</param>
        /// <returns>
        /// Corresponding letters as a string.  
        /// </returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "number")]
        public static string ConvertToLowerLetter(int number)
        {
            // Numbers start at 1; zero or a negative number fails validation.
            Robustness.ValidateArgumentRange("ValidNumberRange", 1d, int.MaxValue, (double)number);
         
            // Moving to a zero base makes the scheme bijective, like spreadsheet columns: 1 gives
            // "a", 26 gives "z", 27 gives "aa", and 28 gives "ab".
            number--;
            int index = number % oneletter;
            // Values 0 to 25 after the shift fit in one letter; larger values recurse on the
            // leading part, for example 27 becomes 26, then index 0 and prefix (26-0)/26 = 1,
            // which gives "a" + "a".
            if (number == index)
            {
                return letters[index].ToString();
            }
            else
            {
                return ConvertToLowerLetter((number - index) / oneletter) + letters[index].ToString();
            }
        }
    }
}
