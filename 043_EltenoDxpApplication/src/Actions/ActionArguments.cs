using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Class holding arguments to a external action.
	/// </summary>
	internal class ActionArguments : IEnumerable<ActionArgument>
	{
		/// <summary>
		/// The arguments are copied into an array once, so a lazy source is enumerated only at
		/// construction.
		/// </summary>
		private readonly ActionArgument[] arguments;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="arguments">The arguments.</param>
		public ActionArguments(IEnumerable<ActionArgument> arguments)
		{
			this.arguments = arguments.ToArray();
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>enumerator</returns>
		public IEnumerator<ActionArgument> GetEnumerator()
		{
			return ((IEnumerable<ActionArgument>)arguments).GetEnumerator();
		}

		/// <summary>
		/// IEnumerable interface.
		/// </summary>
		/// <returns></returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Get an argument based on its name.
		/// </summary>
		/// <param name="name">the name of the value.</param>
		/// <returns>the value, or null it not found.</returns>
		public ActionArgument this[string name]
		{
			get
			{
				// Names are matched ordinally and the first match wins, so with duplicate names
				// the later ones can't be reached by name; an unknown name gives null.
				return arguments.FirstOrDefault(a => a.Name.EqualsOrdinal(name));
			}
		}
	}
}
