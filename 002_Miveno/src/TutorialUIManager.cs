/*
 * A UIWindow that keeps a static reference to the most recently awakened instance and shows or
 * hides the tutorial through ToggleTutorialWindow, based on the base class's Active flag. It also
 * records whether the local player object exists, using the spawned and destroyed EventHub events.
 */
using UnityEngine;

    public class TutorialUIManager : UIWindow
    {
        public static TutorialUIManager Instance;

        [SerializeField] private KeyCode tutorialKey;

        private bool localPlayerSpawned;
        private void Awake()
        {
            base.Awake();
            Instance = this;
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerObjectDestroyed);

        }
        private void OnLocalPlayerObjectSpawned(object obj)
        {
            localPlayerSpawned = true;
        }
        private void OnLocalPlayerObjectDestroyed(object obj)
        {
            localPlayerSpawned = false;
        }

        /// <summary>
        /// Unlike the screenshot window, toggling here sends no game state event.
        /// </summary>
        public void ToggleTutorialWindow()
        {
            if (Active)
            {
                Deactivate();
            }
            else
            {
                Activate();
            }
        }

    }
