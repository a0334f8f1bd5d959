using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Represents the outcome of the synchronization process.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PreferenceSynchronizationDiff
	{
		/// <summary>
		/// Any of these may be null; the constructor stores them without checks.
		/// </summary>
		private PreferenceCache userDiff;
		private PreferenceCache globalAndGroupDiff;
		private SynchronizationExtent synchExtent;
		/// <summary>
		/// The timestamp is kept as the string that was passed in and is never parsed.
		/// </summary>
		private string timeStamp;


		/// <summary>
		/// Creates a new instance of PreferenceSynchroizatonDiff.
		/// </summary>
		public PreferenceSynchronizationDiff(PreferenceCache userDiff, PreferenceCache globalAndGroupDiff, SynchronizationExtent synchExtent, string timeStamp)
		{
			this.userDiff = userDiff;
			this.globalAndGroupDiff = globalAndGroupDiff;
			this.synchExtent = synchExtent;
			this.timeStamp = timeStamp;
		}

		/// <summary>
		/// The user diff, needed by cached and database only
		/// </summary>
		public PreferenceCache UserDiff
		{
			get
			{
				return this.userDiff;
			}
		}

		/// <summary>
		/// The global and group diff
		/// </summary>
		public PreferenceCache GlobalAndGroupDiff
		{
			get
			{
				return this.globalAndGroupDiff;
			}
		}

		/// <summary>
		/// Tells us how and where preferences are synchronized needed by cached and database only.
		/// </summary>
		public SynchronizationExtent SynchronizationExtent
		{
			get
			{
				return this.synchExtent;
			}
		}

		/// <summary>
		/// The time stamp
		/// </summary>
		public string TimeStamp
		{
			get
			{
				return this.timeStamp;
			}
		}
	}
}
