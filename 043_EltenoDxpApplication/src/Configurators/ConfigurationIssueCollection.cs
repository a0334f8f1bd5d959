using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Configurators
{
    /// <summary>
    /// Internal API that will be changed in an upcoming version.
    /// 
    /// <para>Collection of configuration issues. Contains textual and language independent information of
    /// configuration errors and warnings.</para>
    /// </summary>
    internal class ConfigurationIssueCollection : IEnumerable<string>
    {
        #region Public Members

        public ConfigurationIssueCollection()
        {
            this.issues = new List<string>();
        }

        #endregion Public Members

        #region Internal Members

        internal void Add(string nonLocalizedMessage, params object[] args)
        {
            // Messages are formatted when added, so the collection stores only finished strings
            // and keeps no arguments.
            this.issues.Add(Localization.Format(nonLocalizedMessage, args));
        }

        internal int Count
        {
            get
            {
                return this.issues.Count;
            }
        }

        #endregion

        #region Implementation of IEnumerable

        /// <summary>
        /// Issues are enumerated in the order they were added, and the collection is empty when
        /// nothing went wrong.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            return this.issues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Private Members

        private readonly List<string> issues;

        #endregion Private Members

    }
}
