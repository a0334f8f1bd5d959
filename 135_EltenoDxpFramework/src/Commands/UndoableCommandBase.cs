using System;

using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// Base class for undoable commands in Elteno's shared undo/redo architecture. 
    /// </summary>
    [Serializable]
    internal abstract class UndoableCommandBase {
        /// <summary>
        /// Excluded from serialization, so after deserialization it is null until it is set again.
        /// </summary>
        [NonSerialized] object nonSerializedObject;

        /// <summary>
        /// This method is called when this command should be executed.
        /// </summary>
        public abstract void Execute();

        protected UndoableCommandBase() {
            nonSerializedObject = null;
        }

        /// <summary>
        /// This method can be implemented by commands owning properties, to optimize history when serializing.
        /// This is not part of the public api.
        /// </summary>
        /// <returns>A changed property, or null</returns>
        public virtual ChangedProperty GetChangedProperty() {
            // Null means the command reports no changed property to the history serializer.
            return null;
        }

        /// <summary>
        /// This method is called when this command should be undone.
        /// </summary>
        public virtual void Unexecute(RestoreContext restoreContext) {
            // By default the restore context is ignored, and this falls through to the
            // parameterless overload. Overriding either one is enough.
            Unexecute();
        }

        /// <summary>
        /// This method is called when this command should be redone.
        /// </summary>
        public virtual void Reexecute(RestoreContext restoreContext) {
            // By default the restore context is ignored, and this falls through to the
            // parameterless overload.
            Reexecute();
        }

        /// <summary>
        /// This method is called when this command should be undone.
        /// </summary>
        public virtual void Unexecute() { }

        /// <summary>
        /// This method is called when this command should be redone.
        /// </summary>
        public virtual void Reexecute() { }

        /// <summary>
        /// Performs the specified action on each node owned by this command.
        /// </summary>
        /// <param name="action">The delegate to invoke on each owned node.</param>
        /// <remarks><para>
        /// This method is only intended to be used by the object model.
        /// </para><para>
        /// When overriding this method, care should be taken to ensure that <c>base.ForEachOwnedNode()</c> 
        /// is called at the beginning of the implementation such that nodes are visited
        /// in the correct order.
        /// </para>
        /// </remarks>
        public virtual void ForEachOwnedNode(Action<Node> action) { }

        /// <summary>
        /// Gets a value indicating whether the command should be visible in the command history. 
        /// </summary>
        /// <remarks>
        /// <c>Invisible</c> returns false by default. It should not be overridden outside the object model.
        /// </remarks>
        public virtual bool Invisible {
            // Visible by default; when it returns true, the command is meant to stay out of the
            // history display.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the command is undoable  or not.
        /// </summary>
        /// <remarks>
        /// Should not be overridden outside the object model.
        /// </remarks>
        public virtual bool Undoable { get { return true; } }

        /// <summary>
        /// Gets the name of the operation, a programmer-friendly name useful for debugging.
        /// </summary>
        /// <remarks>
        /// Should not be overridden outside the object model.
        /// </remarks>
        public virtual string Name {
            // Defaults to the runtime type name, so each subclass reports its own name without
            // overriding.
            get { return GetType().Name; }
        }

        /// <summary>
        /// Gets the name of the operation, contains the current locale.
        /// </summary>
        /// <remarks>
        /// Should not be overridden outside the object model.
        /// </remarks>
        public virtual string DisplayName {
            // An empty string means the command supplies no localized name.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets or sets the nonserialized object.
        /// </summary>
        public virtual object NonSerializedObject {
            get { return nonSerializedObject; }
            set { nonSerializedObject = value; }
        }
    }
}
