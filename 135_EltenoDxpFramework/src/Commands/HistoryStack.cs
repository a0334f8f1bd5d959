using System;
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// Represents a stack of history entries.
    /// </summary>
    internal class HistoryStack
    {
        /// <summary>
        /// The end of the list is the top of the stack, so pushes and pops stay at the cheap end of
        /// the list.
        /// </summary>
        private List<string> displayNameStack;

        [DoNotUseOutsideAssemblyAttribute]
        internal HistoryStack()
        {
            this.displayNameStack = new List<string>();
        }

        /// <summary>
        /// Peeks the display name of the topmost history entry.
        /// </summary>
        /// <returns>The display name of the topmost history entry.</returns>
        public string PeekDisplayName()
        {
            return this.PeekDisplayName(0);
        }

        /// <summary>
        /// Peeks the display name at the given depth.
        /// </summary>
        /// <param name="depth">The depth.</param>
        /// <returns>The display name of the history entry at the given depth. The topmost entry corresponds to the
        /// depth 0 and the history entry immediately below it, corresponds to depth 1.</returns>
        public string PeekDisplayName(int depth)
        {
            // Depth counts down from the end of the list, so with three entries depth 0 reads
            // index 2 and depth 2 reads index 0; a depth equal to or above Count, or below zero,
            // throws.
            return this.displayNameStack[this.displayNameStack.Count - 1 - depth];
        }

        /// <summary>
        /// Gets the number of history entries on the stack.
        /// </summary>
        /// <value>The number of history entries on the stack.</value>
        public int Count
        {
            get
            {
                return this.displayNameStack.Count;
            }
        }

        /// <summary>
        /// Occurs when the state of the object changes.
        /// </summary>
        public event EventHandler<EventArgs> Changed;

        private void OnChanged()
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a null invocation.
            EventHandler<EventArgs> changed = this.Changed;
            if (changed != null)
            {
                // Handlers receive null rather than an event args instance, so they must not read
                // the argument.
                changed(this, null);
            }
        }

        /// <summary>
        /// Pushes a display name on the stack.
        /// </summary>
        /// <param name="displayName">A display name text.</param>
        [DoNotUseOutsideAssemblyAttribute]
        internal void PushDisplayName(string displayName)
        {
            this.displayNameStack.Add(displayName);
            this.OnChanged();
        }

        /// <summary>
        /// Pops a display name from the stack.
        /// </summary>
        /// <returns>The topmost display name.</returns>
        [DoNotUseOutsideAssemblyAttribute]
        internal string PopDisplayName()
        {
            // Popping an empty stack throws, because index -1 is out of range; callers must check
            // Count first.
            string displayName = this.displayNameStack[this.displayNameStack.Count - 1];
            this.displayNameStack.RemoveAt(this.displayNameStack.Count - 1);
            this.OnChanged();
            return displayName;
        }

        /// <summary>
        /// Clears the stack.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal void Clear()
        {
            // Changed is raised even when the stack was already empty.
            this.displayNameStack.Clear();
            this.OnChanged();
        }
    }
}
