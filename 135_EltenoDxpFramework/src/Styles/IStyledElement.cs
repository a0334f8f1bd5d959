/*
 * One element in a style tree. It has a name, classes, pseudo-classes and a path.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Styles
{
	internal interface IStyledElement
	{
		string Name { get; }

		/// <summary>
		/// A walker can follow Parent upward and stop where IsStyleRoot is set.
		/// </summary>
		IStyledElement Parent { get; }

		bool IsStyleRoot { get; }

		IEnumerable<string> EnumerateClasses();

		IEnumerable<string> EnumeratePseudoClasses();

		StyledElementPath GetPath();
	}
}
