/*
 * An asset holding an ordered list of project steps and a cursor into it. Next and Previous move
 * the cursor within bounds. GoTo either jumps to a step in the list or records a step outside it,
 * which GetCurrentStep then returns until Next, Previous or Init leaves it. For example, in flow
 * A, B, C at B, GoTo X gives X; Next then gives C, while Previous would give B.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.Navigation
{
    [CreateAssetMenu(fileName = "UserFlow", menuName = "PELVOTIX/User Flow", order = 1)]
    public class UserFlow : ScriptableObject
    {
        [SerializeField] public List<StateManager.ProjectCreationStep> flow;
        private int currentStepId;

        public int CurrentStepId
        {
            get
            {
                return currentStepId;
            }
        }

        private StateManager.ProjectCreationStep currentStep;
        /// <summary>
        /// Set when GoTo targets a step missing from the list; currentStepId keeps its last in-flow
        /// value.
        /// </summary>
        private bool isOutOfFlow;

        public void Init(int currentStepId)
        {
            this.currentStepId = currentStepId;
            isOutOfFlow = false;
        }

        public StateManager.ProjectCreationStep GetCurrentStep()
        {
            if (CurrentStepId >= flow.Count)
            {
                Debug.LogError("Out of bounds. Your flow is empty, or you are trying to reach an undefined step.");
            }
            if (!isOutOfFlow)
            {
                currentStep = flow[CurrentStepId];
            }
            return currentStep;
        }

        public StateManager.ProjectCreationStep Next()
        {
            // At the end the cursor stays on the last step: with three steps, id 2 stays 2.
            if ((currentStepId + 1) < flow.Count)
            {
                currentStepId++;
            }
            isOutOfFlow = false;
            return GetCurrentStep();
        }

        public StateManager.ProjectCreationStep Previous()
        {
            if (isOutOfFlow)
            {
                isOutOfFlow = false;
                return GetCurrentStep();
            }

            if ((currentStepId - 1) >= 0)
            {
                currentStepId--;
            }
            return GetCurrentStep();
        }

        public void GoTo(StateManager.ProjectCreationStep step)
        {
            int i = 0;
            // Duplicate steps resolve to their first index.
            foreach (StateManager.ProjectCreationStep s in flow)
            {
                if (s == step)
                {
                    currentStepId = i;
                    currentStep = step;
                    isOutOfFlow = false;
                    return;
                }
                i++;
            }
            currentStep = step;
            isOutOfFlow = true;
        }
    }
}
