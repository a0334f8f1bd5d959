/*
 * Wraps a read-only PreferencesControl in a tab page, with Edit and Advanced buttons for a group
 * from the administration view. Setting Group builds a user-directory Group from the same fields
 * and passes it to the inner control, which loads and shows that group's preferences. Edit opens
 * EditPreferencesDialog at the currently selected tree location. On OK it writes the dialog's
 * preferences through PreferenceManager and then reloads the inner control. The Advanced button is
 * enabled or disabled on every Application.Idle according to the handler. The handler and manager
 * should therefore be set before a group is assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences.Administration;
using Elteno.Dxp.Framework.UserDirectory;
using Elteno.Dxp.Internal;

using log4net;
using JetBrains.Annotations;

namespace Elteno.Dxp.Forms.Application.Administration
{
    [DoNotUseOutsideAssembly]
    internal partial class PreferencesPropertiesControl : UserControl
    {
        [NotNull]
private static readonly ILog Log = LogManager.GetLogger(typeof(PreferencesPropertiesControl));

        private Elteno.Dxp.Framework.UserDirectory.Group userDirectoryGroup;
        private AdministrationHandler handler;

        ///<summary>
        /// Gets or sets the administration handler. 
        ///</summary>
        public AdministrationHandler Handler
        {
            // Write-only; ApplicationIdle and AdvancedButtonClick read the field directly.
            set
            {
                this.handler = value;
            }
        }

        private Elteno.Dxp.Forms.Application.Administration.Group group;
        ///<summary>
        /// Gets or sets the properties group.
        ///</summary>
        [CanBeNull]
public Elteno.Dxp.Forms.Application.Administration.Group Group
        {
            get { return group; }
            set
            {
                group = value;
                if (value != null)
                {
                    // A new user-directory group is built on every assignment and kept, because
                    // EditButtonClick passes the same object to the dialog and to SetPreferences.
                    this.userDirectoryGroup =
                        new Elteno.Dxp.Framework.UserDirectory.Group(
                            value.Id, value.Name, value.DomainName, value.UserFriendlyCompositeName, value.DisplayName, value.Email);
                    this.preferencesControl.Group = userDirectoryGroup;
                }
                else
                {
                    this.userDirectoryGroup = null;
                    this.preferencesControl.Group = null;
                }
            }
        }

        ///<summary>
        /// Gets or sets the preference manager used to read and write preferences.
        ///</summary>
        [CanBeNull]
public PreferenceAdministrationManager PreferenceManager
        {
            get
            {
                return preferenceManager;
            }
            // Also forwarded to the inner control, so loading and saving go through the same
            // manager.
            set
            {
                this.preferenceManager = value;
                this.preferencesControl.PreferenceManager = value;
            }
        }

        PreferenceAdministrationManager preferenceManager;

        /// <summary>
        /// Creates a new instance of class <code>PreferencesPropertiesControl</code>.
        /// </summary>
        public PreferencesPropertiesControl()
        {
            this.InitializeComponent();
            // Application.Idle is a static event, so this subscription keeps the control reachable
            // until Dispose removes it.
            System.Windows.Forms.Application.Idle += ApplicationIdle;
        }

        /// <summary>
        /// Creates a new instance of class <code>PreferencesPropertiesControl</code>.
        /// </summary>
        ///<param name="handler">The administration handler.</param>
        ///<param name="preferenceManager">The preference administration manager used to read and write preferences.</param>
        public PreferencesPropertiesControl([NotNull] AdministrationHandler handler, [NotNull] PreferenceAdministrationManager preferenceManager) : this()
        {
            // Assigning through the property instead of the field also passes the manager on to
            // the inner control.
            this.PreferenceManager = preferenceManager;
            this.handler = handler;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                preferenceManager = null;
                // Without this unsubscription the idle handler would keep running against a
                // disposed control.
                System.Windows.Forms.Application.Idle -= ApplicationIdle;
            }
            base.Dispose(disposing);
        }

        private void ApplicationIdle(object sender, EventArgs e)
        {
            // The && chain stops when group is null, so the handler is only used while a group is
            // set. A non-null group with no handler makes this throw.
            this.advancedButton.Enabled = this.group != null
                && this.handler.GroupWritingAllowed && !this.handler.IsImmutable(this.group);
        }


        ///<summary>
        /// Performs actions associated with clicking the advanced button.
        ///</summary>
        ///<param name="sender">The contoll invoking the method.</param>
        ///<param name="e">Event arguments.</param>
        private void AdvancedButtonClick(object sender, EventArgs e)
        {
            PrimaryGroupDialog.SetPrimaryGroup(this.handler, this.group);
        }


        private void EditButtonClick(object sender, EventArgs e)
        {
            // Captured before the dialog opens so that the dialog starts at the same node the user
            // was viewing.
            List<int> preferenceLocation =
                this.preferencesControl.GetPreferenceLocation();

            EditPreferencesDialog editPreferencesDialog = new EditPreferencesDialog();
            editPreferencesDialog.PreferenceManager = this.preferenceManager;
            editPreferencesDialog.Group = this.userDirectoryGroup;

            if (preferenceLocation.Count > 0)
            {
                editPreferencesDialog.SetPreferenceLocation(preferenceLocation);
            }

            if (editPreferencesDialog.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    // Saves the dialog's preferences, which may include edits in any category, for
                    // the same group object that the dialog showed.
                    this.PreferenceManager.SetPreferences(this.userDirectoryGroup,
                        editPreferencesDialog.Preferences);
                }
                catch (PreferenceAdministrationException ex)
                {
                    Log.Debug("Could not set preferences.", ex);

                    ErrorDialog.ShowDialog(Properties.Resources.UnableToSetPreferencesTitle,
                         ex.Message, ex);
                    // On failure the inner control is not reloaded and keeps showing the values it
                    // had before the edit.
                    return;
                }

                // Reassigning the group reloads the preferences from the manager, so the read-only
                // view shows what was stored.
                this.preferencesControl.Group = this.userDirectoryGroup;
            }

        }
    }
}
