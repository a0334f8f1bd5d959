using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Scripting
{
    /// <summary>
    /// The scripts of a document: the script definitions kept in it, the scripts run when a
    /// document property changes, and the execution of scripts through the <see cref="ScriptService"/>.
    /// </summary>
    [Serializable]
    [PersistenceVersion(1, 0)]
    [ApiVersion("2.0")]
    public sealed class ScriptManager : DocumentNode
    {
        private readonly UndoableList<ManagedScriptDefinition> managedScripts;
        private readonly UndoableList<PropertyChangedScriptEventHandler> scriptEventHandlers;

        /// <summary>
        /// Creates an empty script manager.
        /// </summary>
        internal ScriptManager()
        {
            CreateProperty(PropertyNames.ManagedScripts, out managedScripts);
            CreateProperty(PropertyNames.ScriptEventHandlers, out scriptEventHandlers);
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        private ScriptManager(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.ManagedScripts, out managedScripts);
            DeserializeProperty(info, context, PropertyNames.ScriptEventHandlers, out scriptEventHandlers);
        }

        /// <summary>
        /// Gets the script definitions of the document, in the order they were added.
        /// </summary>
        [ApiVersion("2.0")]
        public IEnumerable<ScriptDefinition> GetScripts()
        {
            return managedScripts.Select(m => m.ScriptDefinition).Where(s => s != null).ToList();
        }

        /// <summary>
        /// Gets the managed script definitions of the document.
        /// </summary>
        internal IEnumerable<ManagedScriptDefinition> GetManagedScripts()
        {
            return managedScripts.ToList();
        }

        /// <summary>
        /// Gets the managed script that holds the script definition, or null when none does.
        /// </summary>
        internal ManagedScriptDefinition GetManagedScriptDefinition(ScriptDefinition scriptDefinition)
        {
            return managedScripts.FirstOrDefault(m => ReferenceEquals(m.ScriptDefinition, scriptDefinition));
        }

        /// <summary>
        /// Adds the script definition to the document and returns the node that holds it.
        /// </summary>
        internal ManagedScriptDefinition Add(ScriptDefinition scriptDefinition)
        {
            var managedScript = new ManagedScriptDefinition(scriptDefinition);
            managedScripts.Add(managedScript);
            return managedScript;
        }

        /// <summary>
        /// Removes the script from the document; returns false when the document does not hold it.
        /// </summary>
        internal bool Remove(ManagedScriptDefinition managedScript)
        {
            return managedScripts.Remove(managedScript);
        }

        /// <summary>
        /// Gets the script run when the document property changes; false when it has none.
        /// </summary>
        internal bool TryGetScriptEventHandler(ManagedDataProperty dataProperty, out ManagedScript script)
        {
            foreach (PropertyChangedScriptEventHandler handler in scriptEventHandlers)
            {
                if (handler.DataProperty == dataProperty)
                {
                    script = handler.Script;
                    return true;
                }
            }

            script = null;
            return false;
        }

        /// <summary>
        /// Sets the script run when the document property changes, replacing the one it had;
        /// a null script definition leaves the property without one.
        /// </summary>
        internal void SetScriptEventHandler(ManagedDataProperty dataProperty, ManagedScriptDefinition scriptDefinition)
        {
            foreach (PropertyChangedScriptEventHandler handler in scriptEventHandlers.Where(h => h.DataProperty == dataProperty).ToList())
            {
                scriptEventHandlers.Remove(handler);
            }

            if (scriptDefinition != null)
            {
                scriptEventHandlers.Add(new PropertyChangedScriptEventHandler(dataProperty, scriptDefinition));
            }
        }

        /// <summary>
        /// Runs the script with the variables in its scope, in a transaction of its own when the
        /// script asks for one. An untrusted script is not run; a notification tells the user.
        /// </summary>
        [ApiVersion("2.0")]
        public void ExecuteScript(ScriptDefinition scriptDefinition, Dictionary<string, object> scope)
        {
            Robustness.ValidateArgumentNotNull(nameof(scriptDefinition), scriptDefinition);
            ScriptService scriptService = this.RequireService<ScriptService>();
            InternalLibraryManager libraryManager = this.GetService<InternalLibraryManager>();
            NotificationService notificationService = this.GetService<NotificationService>();
            if (scriptDefinition.WrapInTransaction)
            {
                Transactions.ExecuteTransaction(() => scriptService.Execute(scriptDefinition, scope, libraryManager, notificationService));
            }
            else
            {
                scriptService.Execute(scriptDefinition, scope, libraryManager, notificationService);
            }
        }

        /// <summary>
        /// Runs the script code in the language, with the variables in its scope, in a transaction.
        /// </summary>
        [ApiVersion("2.0")]
        public void ExecuteScript(string scriptCode, ScriptLanguage language, Dictionary<string, object> scope)
        {
            ScriptDefinition scriptDefinition = ScriptDefinition.Create(string.Empty, string.Empty, scriptCode, language, ScriptParameterCollection.Empty, true);
            ExecuteScript(scriptDefinition, scope);
        }

        /// <summary>
        /// Runs the script code for the script editor and returns what it printed in
        /// <paramref name="output"/>; false when the script reported a failure.
        /// </summary>
        internal bool ExecuteScriptForDebugging(string scriptCode, ScriptLanguage language, Dictionary<string, object> scope, bool wrapInTransaction, out string output)
        {
            ScriptService scriptService = this.RequireService<ScriptService>();
            using (var outputStream = new MemoryStream())
            {
                bool result = false;
                if (wrapInTransaction)
                {
                    Transactions.ExecuteTransaction(() => result = scriptService.ExecuteForDebugging(scriptCode, language, scope, outputStream));
                }
                else
                {
                    result = scriptService.ExecuteForDebugging(scriptCode, language, scope, outputStream);
                }

                output = Encoding.UTF8.GetString(outputStream.ToArray());
                return result;
            }
        }

        /// <summary>
        /// Reads the script definitions embedded in an analysis file (its EmbeddedScripts.xml), by
        /// the id each is stored under; a definition stored without an id gets a new one.
        /// </summary>
        internal static Dictionary<Guid, ScriptDefinition> ReadEmbeddedScriptDefinitions(Stream stream)
        {
            var result = new Dictionary<Guid, ScriptDefinition>();
            var document = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                document.Load(reader);
            }

            XmlNodeList definitions = document.SelectNodes("//ScriptDefinition");
            foreach (XmlElement definitionElement in definitions.OfType<XmlElement>())
            {
                string idText = definitionElement.GetAttribute("Id");
                if (string.IsNullOrEmpty(idText) && definitionElement.ParentNode is XmlElement parent)
                {
                    idText = parent.GetAttribute("Id");
                }

                Guid id;
                if (!Guid.TryParse(idText, out id))
                {
                    id = Guid.NewGuid();
                }

                result[id] = new ScriptDefinition(definitionElement);
            }

            return result;
        }

        /// <summary>
        /// Handles serialization.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, managedScripts);
            SerializeProperty(info, context, scriptEventHandlers);
        }

        /// <summary>
        /// Contains <see cref="PropertyName"/> objects for all properties
        /// in a <see cref="ScriptManager"/> class.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Constructor is not allowed to be called by clients.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// The name of the list of managed script definitions.
            /// </summary>
            public static readonly PropertyName ManagedScripts = CreatePropertyName(nameof(ManagedScripts));

            /// <summary>
            /// The name of the list of scripts run when a document property changes.
            /// </summary>
            internal static readonly PropertyName ScriptEventHandlers = CreatePropertyName(nameof(ScriptEventHandlers));
        }
    }
}
