/*
 * Carries the result of comparing two snapshots of a preference cache: one diff for the User
 * level, one diff covering the Group and Global levels together, the synchronization extent, and
 * the server snapshot time stamp. The constructor stores the four values exactly as given. The
 * getters hand them back unchanged, and no code here writes the fields after construction. Nothing
 * in the class recomputes, combines or checks the values, so consumers see whatever the creator
 * passed, null included.
 */
namespace Elteno.Dxp.Framework.Preferences
{
    /// <summary>
    /// Reports difference between two versions of a PreferenceObjectCache.
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class PreferenceObjectSynchronizationDiff
    {
        /// <summary>
        /// Difference between the User levels of the two caches.
        /// </summary>
        private PreferenceClassCacheDiff userDiff;

        /// <summary>
        /// Difference between the Group and Global levels of the two caches.
        /// </summary>
        private PreferenceClassCacheDiff globalAndGroupDiff;

        /// <summary>
        /// The synchronization extent (Group, Global, User, All or CobrandingTemplate) of this PreferenceObjectSynchronization.
        /// </summary>
        private SynchronizationExtent synchExtent;

        /// <summary>
        /// A time stamp identifying the snapshot of the cache when it was obtained from the server.
        /// </summary>
        private string timeStamp;

        /// <summary>
        /// Creates an instance of the PreferenceObjectSynchronizationDiff class.
        /// </summary>
        /// <param name="userDiff">The difference between the User levels of the two caches.</param>
        /// <param name="globalAndGroupDiff">The difference between the Group and Global levels of the two caches</param>
        /// <param name="synchExtent">The synchronization extent (Group, Global, User, All or CobrandingTemplate) of this PreferenceObjectSynchronization.</param>
        /// <param name="timeStamp">A time stamp identifying the snapshot of the cache when it was obtained from the server.</param>
        public PreferenceObjectSynchronizationDiff(
            PreferenceClassCacheDiff userDiff, 
            PreferenceClassCacheDiff globalAndGroupDiff,
            SynchronizationExtent synchExtent,
            string timeStamp)
        {
            // The arguments are stored without null checks, so a null diff or time stamp reaches
            // the matching getter as null.
            this.userDiff = userDiff;
            this.globalAndGroupDiff = globalAndGroupDiff;
            // The class never reads the extent itself; it only travels alongside the two diffs for
            // consumers to inspect.
            this.synchExtent = synchExtent;
            // The time stamp is kept as an opaque string; nothing here parses, compares or
            // validates it.
            this.timeStamp = timeStamp;
        }

        /// <summary>
        /// Gets the difference between the User levels of the two caches.
        /// </summary>
        public PreferenceClassCacheDiff UserDiff
        {
            get
            {
                // Returns the same reference the constructor stored, with no copy, so changes made
                // through it are seen by every holder of this object.
                return this.userDiff;
            }
        }

        /// <summary>
        /// Gets the difference between the Group and Global levels of the two caches.
        /// </summary>
        public PreferenceClassCacheDiff GlobalAndGroupDiff
        {
            get
            {
                // Group and Global share one diff object, so consumers cannot get the two levels
                // separately from this class.
                return this.globalAndGroupDiff;
            }
        }

        /// <summary>
        /// Gets a PreferenceObjectSyncronizationExtent representing which parts of the WorkingCache are considered synchronized with the server -
        /// the Group and/or Global levels, and/or the User level.
        /// </summary>
        public SynchronizationExtent SynchronizationExtent
        {
            get
            {
                return this.synchExtent;
            }
        }

        /// <summary>
        /// Gets the time stamp identifying the snapshot of the cache when it was obtained from the server.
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
