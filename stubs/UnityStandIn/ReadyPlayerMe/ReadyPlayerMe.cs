// Stand-in of Ready Player Me (ReadyPlayerMe, .Core, .AvatarCreator): the avatar creator's state machine, its base
// components, and the avatar data types the project reads. Avatar downloads and the creator's web API are not rebuilt.
using System;
using System.Collections.Generic;
using UnityEngine;
using ReadyPlayerMe.AvatarCreator;
using ReadyPlayerMe.Core;

namespace ReadyPlayerMe.Core
{
    public enum OutfitGender
    {
        Masculine,
        Feminine
    }

    public enum BodyType
    {
        FullBody,
        HalfBody
    }

    /// <summary>What is known about a downloaded avatar.</summary>
    [Serializable]
    public partial class AvatarMetadata
    {
        public OutfitGender OutfitGender;
    }
}

namespace ReadyPlayerMe.AvatarCreator
{
    /// <summary>The creator's asset categories.</summary>
    public enum Category
    {
        FullBody
    }
}

namespace ReadyPlayerMe
{
    public enum StateType
    {
        EndState
    }

    /// <summary>One step of the avatar creator.</summary>
    public abstract partial class State : MonoBehaviour
    {
        public abstract StateType StateType { get; }

        public abstract StateType NextState { get; }

        public abstract void ActivateState();

        public abstract void DeactivateState();
    }

    /// <summary>
    /// Moves between the creator's states (the State components below it): SetState deactivates the current one,
    /// remembers it, and activates the new one; GoToPreviousState returns to the one before.
    /// </summary>
    public partial class AvatarCreatorStateMachine : MonoBehaviour
    {
        public StateType startingState;

        protected readonly Stack<StateType> previousStates = new Stack<StateType>();

        State m_current;

        /// <summary>Raised with the avatar id when the creator has saved an avatar.</summary>
        public event Action<string> AvatarSaved;

        public void SetState(StateType stateType)
        {
            if (m_current != null)
            {
                previousStates.Push(m_current.StateType);
            }
            Switch(stateType);
        }

        public virtual void GoToPreviousState()
        {
            if (previousStates.Count > 0)
            {
                Switch(previousStates.Pop());
            }
        }

        void Switch(StateType stateType)
        {
            State next = null;
            foreach (State s in GetComponentsInChildren<State>(true))
            {
                if (s.StateType == stateType)
                {
                    next = s;
                    break;
                }
            }
            if (m_current != null)
            {
                m_current.DeactivateState();
            }
            m_current = next;
            if (m_current != null)
            {
                m_current.ActivateState();
            }
        }
    }

    /// <summary>Builds the creator's category buttons and zooms the preview camera.</summary>
    public partial class CategoryUICreator : MonoBehaviour
    {
        protected BodyType bodyType;

        protected virtual void DefaultZoom()
        {
        }

        protected virtual void SwitchZoomByCategory(Category category)
        {
        }
    }

    /// <summary>The creator's avatar selection step: loads the chosen avatar and saves it.</summary>
    public partial class AvatarCreatorSelection : MonoBehaviour
    {
        protected virtual void ProcessAvatar(GameObject avatar)
        {
        }

        protected virtual void OnSaveButton()
        {
            Save();
        }

        protected void Save()
        {
        }
    }
}
