/*
 * Implements an undoable command whose Execute does nothing; it only reports which property of a
 * node changed. The property is looked up again by name whenever it is asked for.
 */
using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Commands
{
	[Serializable]
	internal class PropertyChangedCommand : UndoableCommandBase
	{
		/// <summary>
		/// Initializes a PropertyChangedCommand
		/// </summary>
        public PropertyChangedCommand(ILookupPropertyName node, PropertyName propertyName)
		{
			// Only the name string is stored. GetChangedProperty resolves it back to a
			// PropertyName through the node.
			name = propertyName.Internals.Name;
			this.node = node;
		}

        /// <summary>
        /// Method to execute the undoable command.
        /// </summary>
        public override void Execute()
        {
        }

        /// <summary>
        /// Throws if the node's lookup returns null for the stored name. The cast also requires the
        /// node to be a DocumentNode.
        /// </summary>
        public override ChangedProperty GetChangedProperty()
	    {
	        PropertyName propertyName = this.node.Get(this.name);
	        if (propertyName == null)
	        {
                throw ExceptionHelper.InvalidOperation("PropertyName '{0}' is not included in ILookupPropertyName.Get of '{1}'.", name, node.GetType().Name);
	        }
            return new ChangedProperty((DocumentNode) this.node, propertyName);
	    }

		private readonly ILookupPropertyName node;
		private readonly string name;
	}
}
