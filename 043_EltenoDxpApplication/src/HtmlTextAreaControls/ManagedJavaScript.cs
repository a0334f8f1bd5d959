using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    /// <summary>
    /// This class can currently only be instanciated through a Text Area control
    /// </summary>
    [Serializable]
    [PersistenceVersion(13)]
    internal sealed class ManagedJavaScript : DocumentNode
    {
        /// <summary>
        /// A list of property names for ManagedJavaScript.
        /// </summary>
        public new abstract class PropertyNames : HtmlTextAreaControl.PropertyNames
        {
            /// <summary>
            /// The name of the property holding the script for this ManagedJavaScript.
            /// </summary>
            public static readonly PropertyName ManagedScript = CreatePropertyName("ManagedScript");

            /// <summary>
            /// The name of the ScriptApplication property.
            /// </summary>
            public static readonly PropertyName ScriptApplication = CreatePropertyName("ScriptApplication");
        }

        // Properties
        private readonly UndoableProperty<ManagedScript> scriptApplication = null;

        /// <summary>
        /// The script's own trigger is followed through the ScriptApplication property, so
        /// replacing the script and changing the current one both fire the ManagedScript event
        /// relay.
        /// </summary>
        static readonly StatelessDependencyDeclarer ManagedScriptTrigger = thisNode =>
        {
            return Trigger.CreateMutablePropertyTrigger<ManagedScript>(thisNode, PropertyNames.ScriptApplication, node => node.GetTrigger());
        };

        /// <summary>
        /// /// Initializes a new instance of the <see cref="ManagedJavaScript"/> class.
        /// </summary>
        public ManagedJavaScript()
        {
            // The script starts out null; DisplayName copes with that by returning an empty
            // string.
            CreateProperty(PropertyNames.ScriptApplication, out this.scriptApplication, default(ManagedScript));
            InitRuntimeProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedJavaScript"/> class.
        /// </summary>
        ManagedJavaScript(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Only ScriptApplication is persisted; the ManagedScript relay is rebuilt by
            // InitRuntimeProperties in both constructors.
            DeserializeProperty(info, context, PropertyNames.ScriptApplication, out this.scriptApplication);
            InitRuntimeProperties();
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, scriptApplication);
        }

        private void InitRuntimeProperties()
        {
            // Runtime relays are not serialized, so this must run after the property exists, in
            // every constructor.
            CreateEventRelay(PropertyNames.ManagedScript, ManagedScriptTrigger);
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get
            {
                // The value is read once so the null check and the later reads all see the same
                // script.
                ManagedScript scriptApplicationValue = ScriptApplication;
                if (scriptApplicationValue == null)
                {
                    return String.Empty;
                }

                string errors;
                // A script with errors shows the error text in place of its name and arguments.
                if (scriptApplicationValue.HasErrors(out errors))
                {
                    return errors;
                }

                StringBuilder sb = new StringBuilder();
                ManagedScriptDefinition definitionValue = scriptApplicationValue.ManagedScriptReference;
                sb.Append(definitionValue.ScriptDefinition.Name);

                // True until the first argument is written; it decides whether the opening " ("
                // has been written and a ")" is owed. Example: name "Filter" with arguments 5 and
                // "x" gives "Filter (5, x)", and with no arguments just "Filter".
                bool needClosure = true;
                foreach (KeyValuePair<string, ManagedScriptArgumentValue> pair in scriptApplicationValue.GetArguments())
                {
                    if (needClosure)
                    {
                        sb.Append(" (");
                        needClosure = false;
                    }
                    else
                    {
                        sb.Append(", ");
                    }

                    // Only the argument values are listed; the argument names are left out.
                    sb.Append(pair.Value.Value);
                }

                if (!needClosure)
                {
                    sb.Append(')');
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the managed script.
        /// </summary>
        /// <value>The managed script.</value>
        [SuppressMessage("Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "We have to keep a reference to the type ManagedScript, and the hiding is intentional.")]
        public ManagedScript ScriptApplication
        {
            get
            {
                return this.scriptApplication.Value;
            }

            set
            {
                this.scriptApplication.Value = value;
            }
        }

        /// <summary>
        /// Determines whether this instance is equivalent to the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns><c>true</c> if the specified object is equivalent; otherwise, <c>false</c>.</returns>
        internal bool IsEquivalentTo(object obj)
        {
            ManagedJavaScript other = obj as ManagedJavaScript;
            if (other == null)
            {
                return false;
            }

            // Same instance: equivalent without looking at the scripts.
            if (this == other)
            {
                return true;
            }

            // Compares only the script definitions, so two nodes with the same definition but
            // different argument values are equivalent. This throws if either ScriptApplication is
            // still null.
            return
                this.ScriptApplication.ManagedScriptReference.ScriptDefinition.IsEquivalentTo(other.ScriptApplication.ManagedScriptReference.ScriptDefinition);
        }
    }
}
