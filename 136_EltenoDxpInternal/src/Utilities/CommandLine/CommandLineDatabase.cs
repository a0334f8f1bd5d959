using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// Database with results from command line parsing
	/// <para>Indexable by switch and generic argument types</para>
	/// </summary>
	internal class CommandLineDatabase
	{
		private readonly Dictionary<Switch, object> switchSet;
		private readonly Dictionary<Arguments, object> argumentDictionary;

		internal CommandLineDatabase()
		{
			switchSet = new Dictionary<Switch, object>();
			argumentDictionary = new Dictionary<Arguments, object>();
		}

		/// <summary>
		/// Add a switch without attached arguments, it is just present or not
		/// </summary>
		internal void Add(Switch theSwitch)
		{
			// The indexer is used, so a repeat is not an error here. Parse rejects duplicate
			// switches before this call.
			switchSet[theSwitch] = null;
		}

		/// <summary>
		/// Add one argument to the database
		/// </summary>
		internal void Add<T>(Arguments<T> argument, T value)
		{
			// Dictionary.Add throws on a duplicate key, so each argument object can be stored at
			// most once.
			argumentDictionary.Add(argument, value);
		}

		/// <summary>
		/// Returns an argument by index operator
		/// </summary>
		/// <param name="argument">the argument</param>
		/// <returns>the value associated with the argument or null if the index does not exist</returns>
		internal object Value(Arguments argument)
		{
			if (!IsProvided(argument))
			{
				return null;
			}
			return argumentDictionary[argument];
		}

		/// <summary>
		/// Returns an argument by generic index operator
		/// </summary>
		/// <returns>the value associated with the argument or default(T) if the index does not exist</returns>
		internal T Value<T>(Arguments<T> arguments)
		{
			if (!IsProvided(arguments))
			{
				return default(T);
			}
			// This cast is valid because Add<T> only stores a T under an Arguments<T>.
			return (T)argumentDictionary[arguments];
		}

		/// <summary>
		/// Checks if a switch was provided
		/// <note type="implement">
		/// We could have returned an argument similar to the generic index but the types changes between a
		/// present and a non present switch.
		/// (bool) vs (List(bool)) where the list contains the argument list.
		/// </note>
		/// </summary>
		/// <param name="theSwitch">the switch</param>
		/// <returns>true if switch was provided</returns>
		internal bool IsProvided(Switch theSwitch)
		{
			return switchSet.ContainsKey(theSwitch);
		}

		/// <summary>
		/// Checks if an argument was provided.
		/// </summary>
		/// <param name="argument">the argument</param>
		/// <returns>true if argument belonging to switch was provided</returns>
		internal bool IsProvided(Arguments argument)
		{
			return argumentDictionary.ContainsKey(argument);
		}
	}
}
