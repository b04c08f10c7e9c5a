using _Miveno.Scripts.UI;
using UnityEngine;
using _Miveno.Scripts;
using UnityEngine.EventSystems;

namespace _Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Casts from the cursor into the scene once the local player has spawned and reports the first
    /// object hit; the layers tested depend on the current game state.
    /// </summary>
    public class AssetLibraryRaycaster : MonoBehaviour
    {
        public LayerMask assetLibraryLayerMask;
        public LayerMask defaultLayerMask;

#pragma warning disable CS0649
        /// <summary>
        /// Raised only when the ray hits a collider; nothing is sent when the cursor is over empty
        /// space.
        /// </summary>
        public static System.Action<GameObject> OnObjectHit;
#pragma warning restore CS0649

        private Camera _mainCam;
        private int _frameCounter = 0;
        /// <summary>
        /// Stays false until the spawn event arrives, so no raycasts run before the player exists.
        /// </summary>
        private bool LocalPlayerSpawned = false;
        float raycastDistance = 500f;

        private void Awake()
        {
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned,
                HandleLocalPlayerObjectSpawnedEvent);
        }

        private void Update()
        {
            if (LocalPlayerSpawned)
            {
                // Used to raycast every third frame only; for example frames 3, 6 and 9 test,
                // unless a key or button went down, or the left button up, this frame.
                _frameCounter++;

                // skip most frames but still process immediately if there’s an actual input event
                if ((_frameCounter % 3 != 0) && !Input.anyKeyDown && !Input.GetMouseButtonUp(0))
                {
                    return;
                }

                // ignore if any UI panels are open
                if (UIPanelManager.Instance.openPanels.Count > 0)
                {
                    return;
                }

                // ignore if cursor is over a UI element
                if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                {
                    return;
                }

                // do the actual checks depending on game state
                var state = GameStateManager.Instance.CurrentState;

                if (state == GameState.BuildMode)
                {
                    CheckRaycastHitWithCursor(assetLibraryLayerMask);
                }
                else if (state == GameState.Normal)
                {
                    CheckRaycastHitWithCursor(defaultLayerMask);
                }
                else if (state == GameState.ColoringMenu)
                {
                    // In the coloring menu, hits are reported only while selection mode is active.
                    if (ColoringObjSelectionManager.Instance.GetSelectionModeActive())
                    {
                        CheckRaycastHitWithCursor(assetLibraryLayerMask);
                    }
                }
            }
        }

        private void HandleLocalPlayerObjectSpawnedEvent(object obj)
        {
            LocalPlayerSpawned = true;
        }

        /// <summary>
        /// Casts a ray from the main camera through the cursor and broadcasts the object it hits (if any).
        /// </summary>
        private void CheckRaycastHitWithCursor(LayerMask layerMask)
        {
            // ensure _mainCam is assigned
            if (_mainCam == null || !_mainCam.isActiveAndEnabled)
                _mainCam = Camera.main;

            // Camera.main can still be null when no enabled camera is tagged main.
            if (_mainCam == null)
                return;

            // create a ray from the mouse position
            Ray ray = _mainCam.ScreenPointToRay(Input.mousePosition);

            // The ray stops at raycastDistance, so objects farther than 500 units are never
            // reported.
            if (Physics.Raycast(ray, out RaycastHit hit, raycastDistance, layerMask))
            {
                // broadcast event with the hit GameObject
                OnObjectHit?.Invoke(hit.collider.gameObject);
            }
        }
    }
}
