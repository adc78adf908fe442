/*
 * Cycles a status icon through a structure's list of states, showing each for
 * TimeForSingleStatusShow seconds (2 by default) through delayed calls on the coroutine manager.
 * Assigning StrucureStates cancels any running cycle and starts it again. A state with no data
 * stops the cycle. A state with no icon shows DefaultStateIcon, or is skipped if there is no
 * default either.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIStructureStateVisualizationController : MonoBehaviour
    {
        [SerializeField] private float TimeForSingleStatusShow = 2f;
        [Inject] private PCCoroutineManager CoroutineManager;
        [Inject] private PCStructureStatesDataManager StatesDataManager;
        [SerializeField] private Sprite DefaultStateIcon;
        [SerializeField] private Image StateIcon;

        public LinkedList<PCStructureStateData.StructureState> StrucureStates
        {
            get { return _StrucureStates; }
            set
            {
                _StrucureStates = value;
                BeginVisualization();
            }
        }

        private LinkedList<PCStructureStateData.StructureState> _StrucureStates = new LinkedList<PCStructureStateData.StructureState>();
        /// <summary>
        /// Node of the state on display. GetNextState advances from it and wraps to the head of the
        /// list after the last node.
        /// </summary>
        private LinkedListNode<PCStructureStateData.StructureState> CurrentDisplayedStateNode;

        private void BeginVisualization()
        {
            CoroutineManager.CancelCoroutine(VisualizationCoroutine);
            // Counts consecutive states that had nothing to draw, and is reset whenever a new list
            // is assigned.
            SkippedStatesCount = 0;
            if (StrucureStates.Count <= 0)
                return;
            
            VisualizeNextState();
        }

        private Coroutine VisualizationCoroutine;
        private int SkippedStatesCount;

        private void VisualizeNextState()
        {
            CurrentDisplayedStateNode = GetNextState();
            // A state without data ends the cycle here, because no further call is scheduled.
            if (!StatesDataManager.TryGetStateData(CurrentDisplayedStateNode.Value, out var stateData))
                return;

            var sprite = stateData.Icon;
            if (sprite || DefaultStateIcon)
            {
                SkippedStatesCount = 0;
                StateIcon.sprite = sprite ? sprite : DefaultStateIcon;
                StateIcon.color = stateData.IconColor;
                // Each shown state schedules the next one, so the cycle runs until it is cancelled
                // or reaches a state without data.
                VisualizationCoroutine = CoroutineManager.DelayedCall(TimeForSingleStatusShow, VisualizeNextState);
            }
            else
            {
                // A state with no icon and no default icon is skipped right away. If every state
                // is like that, the cycle stops after one pass over the list.
                if (++SkippedStatesCount >= StrucureStates.Count)
                {
                    SkippedStatesCount = 0;
                    return;
                }
                VisualizeNextState();
            }
        }

        private LinkedListNode<PCStructureStateData.StructureState> GetNextState()
        {
            if (CurrentDisplayedStateNode?.Next != null)
                return CurrentDisplayedStateNode.Next;

            return StrucureStates.First;
        }

        private void OnDisable()
        {
            // Disabling stops the cycle. It starts again only when StrucureStates is assigned
            // again.
            CoroutineManager.CancelCoroutine(VisualizationCoroutine);
        }
    }
}
