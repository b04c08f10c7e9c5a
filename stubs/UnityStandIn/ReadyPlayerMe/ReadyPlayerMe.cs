// Stand-in of Ready Player Me (ReadyPlayerMe, .Core, .AvatarCreator): the avatar creator's state machine, its states
// and components, the avatar loader and the avatar data types the project reads. Nothing is downloaded and the creator's
// web API is not rebuilt: models are placeholders, and the avatars saved by the creator are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using ReadyPlayerMe.AvatarCreator;
using ReadyPlayerMe.Core;

namespace ReadyPlayerMe.Core
{
    public enum OutfitGender
    {
        None,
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

    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar;
        public string Url;
        public AvatarMetadata Metadata;
    }

    public class FailureEventArgs : EventArgs
    {
        public string Url;
        public string Message;
    }

    /// <summary>
    /// Loads an avatar from its model URL (".../&lt;id&gt;.glb"). A frame later, as after a download, it hands over a
    /// placeholder model named after the id, with the outfit gender the creator saved for it (None when unknown);
    /// any other URL fails.
    /// </summary>
    public class AvatarObjectLoader
    {
        /// <summary>The model service's record: outfit gender by avatar id, for the avatars the creator saved.</summary>
        internal static readonly Dictionary<string, OutfitGender> s_saved = new Dictionary<string, OutfitGender>();

        public event EventHandler<CompletionEventArgs> OnCompleted;
        public event EventHandler<FailureEventArgs> OnFailed;

        public void LoadAvatar(string url)
        {
            Engine.Post(() =>
            {
                string id = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.AbsolutePath.EndsWith(".glb")
                    ? Path.GetFileNameWithoutExtension(uri.AbsolutePath) : "";
                if (id.Length == 0)
                {
                    OnFailed?.Invoke(this, new FailureEventArgs { Url = url, Message = "Not an avatar model URL: " + url });
                    return;
                }
                s_saved.TryGetValue(id, out OutfitGender gender);
                OnCompleted?.Invoke(this, new CompletionEventArgs
                {
                    Avatar = Placeholders.AvatarModel(id), Url = url, Metadata = new AvatarMetadata { OutfitGender = gender }
                });
            });
        }
    }
}

namespace ReadyPlayerMe.AvatarCreator
{
    /// <summary>The creator's asset categories.</summary>
    public enum Category
    {
        FullBody,
        FaceShape,
        HairStyle
    }
}

namespace ReadyPlayerMe
{
    public enum StateType
    {
        GenderSelection,
        AvatarCreator,
        EndState
    }

    /// <summary>One step of the avatar creator, a child of its state machine.</summary>
    public abstract partial class State : MonoBehaviour
    {
        protected AvatarCreatorStateMachine StateMachine => GetComponentInParent<AvatarCreatorStateMachine>(true);

        public abstract StateType StateType { get; }

        public abstract StateType NextState { get; }

        public abstract void ActivateState();

        public abstract void DeactivateState();
    }

    /// <summary>
    /// Moves between the creator's states (the State components below it), from the starting state on Start: SetState
    /// deactivates the current one, remembers it (the starting state begins a new history), and activates the new one;
    /// GoToPreviousState (the back button) returns to the one before.
    /// </summary>
    public partial class AvatarCreatorStateMachine : MonoBehaviour
    {
        public StateType startingState;

        [SerializeField] private Button backButton;

        protected readonly Stack<StateType> previousStates = new Stack<StateType>();

        State m_current;

        /// <summary>Raised with the avatar id when the creator has saved an avatar.</summary>
        public event Action<string> AvatarSaved;

        /// <summary>The outfit gender chosen for the avatar being made.</summary>
        public OutfitGender Gender { get; set; }

        void Start()
        {
            backButton.onClick.AddListener(GoToPreviousState);
            SetState(startingState);
        }

        public void SetState(StateType stateType)
        {
            if (stateType == startingState)
            {
                previousStates.Clear();
            }
            else if (m_current != null)
            {
                previousStates.Push(m_current.StateType);
            }
            Switch(stateType);
        }

        internal void RaiseAvatarSaved(string avatarId) => AvatarSaved?.Invoke(avatarId);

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

    /// <summary>The creator's first step: the new avatar's outfit gender, one button each.</summary>
    public partial class GenderSelection : State
    {
        [SerializeField] private Button masculineButton;
        [SerializeField] private Button feminineButton;

        public override StateType StateType => StateType.GenderSelection;
        public override StateType NextState => StateType.AvatarCreator;

        void Awake()
        {
            masculineButton.onClick.AddListener(() => Choose(OutfitGender.Masculine));
            feminineButton.onClick.AddListener(() => Choose(OutfitGender.Feminine));
        }

        void Choose(OutfitGender gender)
        {
            StateMachine.Gender = gender;
            StateMachine.SetState(NextState);
        }

        public override void ActivateState() => gameObject.SetActive(true);
        public override void DeactivateState() => gameObject.SetActive(false);
    }

    /// <summary>Builds the creator's category buttons (one per Category) and zooms the preview camera.</summary>
    public partial class CategoryUICreator : MonoBehaviour
    {
        protected BodyType bodyType;

        /// <summary>Makes the buttons on first use, then frames the preview for the body type.</summary>
        public void Setup()
        {
            if (transform.childCount == 0)
            {
                foreach (Category category in Enum.GetValues(typeof(Category)))
                {
                    Button button = new GameObject(category.ToString(), typeof(RectTransform)).AddComponent<Button>();
                    button.transform.SetParent(transform, false);
                    button.targetGraphic = button.gameObject.AddComponent<Image>();
                    button.onClick.AddListener(() => SwitchZoomByCategory(category));
                }
            }
            DefaultZoom();
        }

        protected virtual void DefaultZoom()
        {
        }

        protected virtual void SwitchZoomByCategory(Category category)
        {
        }
    }

    /// <summary>
    /// The creator's editing step: makes a new avatar of the chosen gender, shows it with its category buttons, and
    /// saves it: the avatar is recorded, the creator moves on, and AvatarSaved gets the avatar id.
    /// </summary>
    public partial class AvatarCreatorSelection : State
    {
        [SerializeField] private Button saveButton;
        [SerializeField] private CategoryUICreator categoryUICreator;

        GameObject m_avatar;
        string m_avatarId;

        public override StateType StateType => StateType.AvatarCreator;
        public override StateType NextState => StateType.EndState;

        void Awake()
        {
            saveButton.onClick.AddListener(OnSaveButton);
        }

        public override void ActivateState()
        {
            gameObject.SetActive(true);
            m_avatarId = Guid.NewGuid().ToString("N").Substring(0, 24);
            m_avatar = Placeholders.AvatarModel(m_avatarId);
            ProcessAvatar(m_avatar);
        }

        public override void DeactivateState()
        {
            Destroy(m_avatar);
            gameObject.SetActive(false);
        }

        protected virtual void ProcessAvatar(GameObject avatar)
        {
            categoryUICreator.Setup();
        }

        protected virtual void OnSaveButton()
        {
            Save();
        }

        protected void Save()
        {
            AvatarCreatorStateMachine machine = StateMachine;
            AvatarObjectLoader.s_saved[m_avatarId] = machine.Gender;
            machine.SetState(NextState);
            machine.RaiseAvatarSaved(m_avatarId);
        }
    }
}
