using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elteno.Dxp.Web.Menus
{
	/// <summary>
	/// Class containing functionality for identifying type of keys. 
	/// </summary>
	internal class Keyboard
	{
        /// <summary>
        /// Wraps native methods. 
        /// </summary>
		private static class NativeMethods
		{
			/// <summary>
			/// Interpret uCode as virtual-key codes.
			/// </summary>
			public const uint MAPVK_VK_TO_CHAR = 2;

			/// <summary>
			/// The MapVirtualKey function maps virtual-key codes into scan codes or 
			/// translates scan codes into virtual-key codes.
			/// </summary>
			/// <param name="uCode">Virtual-key code or scan code for a key.</param>
			/// <param name="uMapType">Translation to be performed.</param>
			/// <returns>Either scan code, virtual-key code, or character value, 
			/// depending on the value of uCode and uMapType.</returns>
			[DllImport("user32.dll")]
			public static extern int MapVirtualKey(uint uCode, uint uMapType);
		}

        /// <summary>
        /// Checks if key(s) is/are dead key(s). 
        /// </summary>
        /// <param name="keys">The keys to check.</param>
        /// <returns>True if one or more combined keys is dead key, false otherwise.</returns>
		public static bool IsDeadKey(Keys keys)
		{
			// Get the unicode char value
			int val = NativeMethods.MapVirtualKey((uint)keys & 0xFFFF, NativeMethods.MAPVK_VK_TO_CHAR);
			// MapVirtualKey with MAPVK_VK_TO_CHAR sets the top bit of the result for dead keys;
			// the mask tests that bit on the signed int, so a dead key shows up as a negative
			// value.
			if ((val & 0x80000000) != 0)
				return true;

			return false;
		}

        /// <summary>
        /// Checks if key(s) is of type input key. 
        /// </summary>
        /// <param name="keys">The keys to check.</param>
        /// <returns>True if one ore more combinde keys is input key, false otherwise.</returns>
        public static bool IsInputKey(Keys keys)
		{
			// Return for some specific keys
			switch (keys)
			{
				// The switch matches the whole value, so a key combined with any other modifier,
				// such as Shift+Enter, misses these cases and falls through to the dead-key check.
				case Keys.Enter:
					return true;

				case Keys.Delete:
				case (Keys.A | Keys.Control):
				case (Keys.C | Keys.Control):
				case (Keys.V | Keys.Control):
				case (Keys.X | Keys.Control):
				case (Keys.Y | Keys.Control):
				case (Keys.Z | Keys.Control):
					return true;

				// Alt with a numeric keypad digit is how characters are typed by code, so these
				// keys count as input.
				case (Keys.NumPad0 | Keys.Alt):
				case (Keys.NumPad1 | Keys.Alt):
				case (Keys.NumPad2 | Keys.Alt):
				case (Keys.NumPad3 | Keys.Alt):
				case (Keys.NumPad4 | Keys.Alt):
				case (Keys.NumPad5 | Keys.Alt):
				case (Keys.NumPad6 | Keys.Alt):
				case (Keys.NumPad7 | Keys.Alt):
				case (Keys.NumPad8 | Keys.Alt):
				case (Keys.NumPad9 | Keys.Alt):
					return true;
			}

			// Accept dead keys
			if (IsDeadKey(keys))
				return true;

			// Keys not listed and not dead keys are left for menu handling.
			return false;
		}
	}
}
