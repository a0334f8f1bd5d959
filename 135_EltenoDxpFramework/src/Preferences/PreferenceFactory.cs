using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Generic factory class for creating preferences.
	/// </summary>
	internal abstract class PreferenceFactory
	{
		/// <summary>
		/// Creates an instance of a <see cref="PreferenceBase"/>.
		/// </summary>
		/// <returns>An instance of a PreferenceBase.</returns>
		public abstract PreferenceBase CreatePreference();

		/// <summary>
		/// Lets callers learn the produced preference type without creating an instance.
		/// </summary>
		internal abstract Type PreferenceType { [DoNotUseOutsideAssembly] get; }

		/// <summary>
		/// Creates a simple preference factory for creating PreferenceBase instances.
		/// </summary>
		public static PreferenceFactory CreateSimpleFactory<T>() where T : PreferenceBase, new()
		{
			// The new() constraint lets the factory call a public parameterless constructor
			// without reflection.
			return new SimplePreferenceFactory<T>();
		}

		/// <summary>
		/// Prevents a default instance of the <see cref="PreferenceFactory"/> class from being created.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PreferenceFactory()
		{
		}
	}

	/// <summary>
	/// Generic factory class for creating preferences.
	/// </summary>
	internal abstract class PreferenceFactory<T> : PreferenceFactory
	{
		internal override System.Type PreferenceType
		{
			[DoNotUseOutsideAssembly]
			get { return typeof(T); }
		}

		/// <summary>
		/// Prevents a default instance of the <see cref="PreferenceFactory"/> class from being created.
		/// </summary>
		protected PreferenceFactory()
		{
		}
	}

	/// <summary>
	/// A simple preference factory.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SimplePreferenceFactory<T> : PreferenceFactory<T>
		where T : PreferenceBase, new()
	{
		/// <summary>
		/// Creates an instance of type T.
		/// </summary>
		/// <returns>An instance of a <see cref="PreferenceBase"/>.</returns>
		public override PreferenceBase CreatePreference()
		{
			// Each call returns a new instance; nothing is cached.
			return new T();
		}
	}
}
