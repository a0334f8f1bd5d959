using System;

using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Provides access to preferences for the application. Use the application 
	/// object <see cref="Application.PreferenceManager"/> to obtain instances of this class.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class PreferenceManager : DedicatedThreadService, IDisposable
	{
		private readonly InternalPreferenceManager internalPrefMgr;

		/// <summary>
		/// Instances are created only inside the assembly; callers obtain them from the application
		/// object.
		/// </summary>
		internal PreferenceManager(InternalPreferenceManager internalPreferenceManager)
		{
			internalPrefMgr = internalPreferenceManager;
		}

		/// <obsolete><value>Always <c>true</c></value></obsolete>
		/// <value>Obsolete.</value>
		[Obsolete("The preference framework can no longer be turned off. This property will always return true.")]
		[ApiVersion("2.0")]
		public bool Enabled
		{
			[ApiVersion("2.0")]
			get
			{
				// Still checks the calling thread although the result is constant, so misuse from
				// another thread fails here as elsewhere.
				ValidateOnApplicationThread();
				return true;
			}
		}

		internal InternalPreferenceManager InternalPreferenceManager
		{
			get
			{
				ValidateOnApplicationThread();
				return this.internalPrefMgr;
			}
		}

		/// <summary>
		/// Obtains the preference of the indicated type. If the preference does not exist an attempt will be made to load it from a persistence provider.
		/// If it does not exists a new preference with default values will be created.
		/// </summary>
		/// <exception cref="ArgumentException">If type T does not have a default parameter list without modifiers.</exception>
		/// <typeparam name="T">The type of the preference to obtain.</typeparam>
		/// <returns>The preference instance.</returns>
		[ApiVersion("2.0")]
		public T GetPreference<T>() where T : PreferenceBase
		{
			// Thread validation runs before delegating, so the internal manager is reached only
			// from the application thread.
			ValidateOnApplicationThread();
			return this.internalPrefMgr.GetPreference<T>();
		}

		/// <summary>
		/// Determines whether a preference exists.
		/// </summary>
		/// <typeparam name="T">The preference to check for existance.</typeparam>
		/// <returns><c>true</c> if a preference exists otherwise <c>false</c>.</returns>
		[ApiVersion("2.0")]
		public bool PreferenceExists<T>() where T : PreferenceBase
		{
			ValidateOnApplicationThread();
			return this.internalPrefMgr.PreferenceExists(typeof(T));
		}

		/// <obsolete><para>Do no longer dispose the PreferenceManager. It will be disposed
		/// automatically when a disconnect from the data source occurs.</para>
		/// </obsolete>
		/// <summary>
		/// Disposes the Preference Manager. Saves any data if needed.
		/// </summary>
		[ApiVersion("2.0")]
		public void Dispose()
		{
			// The internal manager is intentionally not disposed here, since a caller may
			// dispose this instance in one stage of the analysis and keep working with it later.
		}
	}
}
