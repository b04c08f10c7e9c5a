/*
 * Keeps a single scene-wide copy of the current GameState by listening on the global EventHub. The
 * first instance claims the static Instance and subscribes to state changes and to the local
 * player spawning, while later instances destroy themselves. A spawn resets the state to Normal,
 * and a state change overwrites it with the dispatched value.
 */
using UnityEngine;

namespace _Miveno.Scripts.UI
{
    public class GameStateManager : MonoBehaviour
    {
        public static GameStateManager Instance;

        public GameState CurrentState;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // A second manager destroys itself without subscribing.
                Destroy(gameObject);
                return;
            }

            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.GameStateChanged, OnGameStateChanged);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
        }

        private void OnDestroy()
        {
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.GameStateChanged, OnGameStateChanged);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
        }

        private void OnLocalPlayerObjectSpawned(object obj)
        {
            CurrentState = GameState.Normal;
        }

        private void OnGameStateChanged(object obj)
        {
            // A payload that is not a GameState falls back to Normal.
            CurrentState = obj is GameState state ? state : GameState.Normal;
        }
    }
}
