/*
 * Tracks which visuals are selected: one active visual plus an ordered list of earlier selections,
 * where Guid.Empty means there is no active visual. HandleClick routes a click to Toggle, Add or
 * SetActiveVisual according to the modifier keys. Each of those methods calls the change callback
 * after it changes state, and Set does so only when asked. Enumeration and Count treat the active
 * visual as the last entry, so callers see the selections in order with the active one at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    internal class MultiSelectSet : IEnumerable<Guid>
    {
        /// <summary>
        /// Earlier selections in the order they were made; Add, Set and Toggle keep the active
        /// visual out of this list.
        /// </summary>
        private readonly List<Guid> selectedVisualIds;
        private readonly Action onChangeAction;
        public MultiSelectSet(Action onChangeAction, Guid activeVisual)
        {
            selectedVisualIds = new List<Guid>();
            this.onChangeAction = Robustness.ValidateNotNull(onChangeAction);
            ActiveVisual = activeVisual;
        }

        public Guid ActiveVisual { get; private set; }

        /// <summary>
        /// For example, two earlier selections and a non-empty active visual give 3, and with
        /// Guid.Empty as active the same list gives 2.
        /// </summary>
        public int Count => selectedVisualIds.Count + (ActiveVisual != Guid.Empty ? 1 : 0) ;

        public void Add(Guid guid)
        {
            // Contains is the LINQ call over this set's enumerator, so it checks both the list and
            // the active visual; adding an id that is already selected changes nothing and raises
            // no callback.
            if (this.Contains(guid))
            {
                return;
            }

            // The previous active visual moves to the end of the list before the new id takes its
            // place.
            if (ActiveVisual != Guid.Empty)
            {
                selectedVisualIds.Add(ActiveVisual);
            }

            ActiveVisual = guid;
            onChangeAction();
        }

        public IEnumerator<Guid> GetEnumerator()
        {
            foreach (var id in selectedVisualIds)
            {
                yield return id;
            }

            if (ActiveVisual != Guid.Empty)
            {
                yield return ActiveVisual;
            }
        }

        /// <summary>
        /// Ctrl wins when both keys are pressed, and a plain click narrows the selection to the
        /// clicked visual.
        /// </summary>
        public void HandleClick(Guid guid, bool ctrlKeyPressed, bool shiftKeyPressed)
        {
            if (ctrlKeyPressed)
            {
                Toggle(guid);
            }
            else if (shiftKeyPressed)
            {
                Add(guid);
            }
            else
            {
                SetActiveVisual(guid);
            }
        }

        public void Set(Guid activeVisualId, IEnumerable<Guid> selectedVisualIds, bool shouldRaiseEvent = false)
        {
            // Entries equal to activeVisualId are filtered out so the active visual is not counted
            // twice; other duplicates in the input are kept.
            this.selectedVisualIds.Clear();
            ActiveVisual = activeVisualId;
            this.selectedVisualIds.AddRange(selectedVisualIds.Where(id => id != activeVisualId));
            if (shouldRaiseEvent)
            {
                onChangeAction();
            }
        }

        public void SetActiveVisual(Guid activeGuid, bool triggeredByModelChange = false)
        {
            var isActiveVisualChange = ActiveVisual == activeGuid;
            var hasAlreadySelectedMoreThanOne = selectedVisualIds.Count == 0;
            // The method returns without change when activeGuid is already active and nothing else
            // is selected, or when it is already active and the call comes from a model change. In
            // every other case the earlier selections are cleared and the callback runs.
            if (isActiveVisualChange && hasAlreadySelectedMoreThanOne || (isActiveVisualChange && triggeredByModelChange))
            {
                return;
            }

            selectedVisualIds.Clear();
            ActiveVisual = activeGuid;
            onChangeAction();
        }

        public void Toggle(Guid guid)
        {
            // Toggling off the active visual promotes the most recent earlier selection, so list
            // [A, B] with active C becomes list [A] with active B. A lone active visual cannot be
            // toggled off.
            if (ActiveVisual == guid)
            {
                if (selectedVisualIds.Count == 0)
                {
                    return;
                }

                ActiveVisual = selectedVisualIds.Last();
                selectedVisualIds.Remove(ActiveVisual);
                onChangeAction();
            }
            else if (selectedVisualIds.Contains(guid))
            {
                selectedVisualIds.Remove(guid);
                onChangeAction();
            }
            else
            {
                // An id that is not yet selected is added and becomes the active visual.
                Add(guid);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
