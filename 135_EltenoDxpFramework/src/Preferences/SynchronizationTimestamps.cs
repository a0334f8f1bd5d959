/*
 * Records which server URI and user name a pair of synchronization timestamps belongs to: one for
 * keyed preferences and one for preference objects. Timestamps are opaque strings that start at
 * "0". ResetTimestamps returns them to that value while keeping the server and user.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Framework.Preferences
{
    [PersistenceVersion(1, 0)]
    [DoNotUseOutsideAssembly]
    [Serializable]
    internal class SynchronizationTimeStamps
    {
        private Uri serverUri;
        private string username;
        /// <summary>
        /// "0" is both the initial value and the value ResetTimestamps writes, so a fresh instance
        /// and a reset one look the same.
        /// </summary>
        private string preferencesTimeStamp = "0";
        private string preferenceObjectsTimeStamp = "0";



        public SynchronizationTimeStamps()
        {
        }

        /// <summary>
        /// Copies all four fields from other, and throws ArgumentNullException when other is null.
        /// </summary>
        public void Set(SynchronizationTimeStamps other)
        {
            if (other == null) throw new ArgumentNullException("other");
            this.serverUri = other.serverUri;
            this.username = other.username;
            this.preferencesTimeStamp = other.preferencesTimeStamp;
            this.preferenceObjectsTimeStamp = other.preferenceObjectsTimeStamp;
        }

        public string PreferencesTimeStamp
        {
            get
            {
                return preferencesTimeStamp;
            }
            set
            {
                preferencesTimeStamp = value;
            }
        }

        public string PreferenceObjectsTimeStamp
        {
            get
            {
                return preferenceObjectsTimeStamp;
            }
            set
            {
                preferenceObjectsTimeStamp = value;
            }
        }

        public Uri ServerUri
        {
            get
            {
                return serverUri;
            }
            set
            {
                serverUri = value;
            }
        }

        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }
        /// <summary>
        /// Only the two timestamps are reset; ServerUri and Username stay as they are.
        /// </summary>
        public void ResetTimestamps()
        {
            this.preferenceObjectsTimeStamp = "0";
            this.preferencesTimeStamp = "0";
        }

    }
}
