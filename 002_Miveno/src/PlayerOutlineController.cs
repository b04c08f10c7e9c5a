/*
 * Each frame, once the local player has spawned, casts a ray from the mouse into the layers in
 * objectLayerMask. On hitting a player that is not the local one, it adds an Outline component and
 * shows that player's name tag above their mesh. The EventHub spawn and destroy events switch this
 * on and off. Every helper reads currentSelectedPlayer, so it must be set before outlining or
 * tagging and cleared only after both are undone.
 */
using UnityEngine;

// Outlines the player under the mouse cursor and shows their name tag
public class PlayerOutlineController : MonoBehaviour
{
    private float raycastDistance = 250f;
    private float playerTagYOffset = 0.3f;
    [SerializeField] private LayerMask objectLayerMask;

    private Color outlineColor = new(0, 1, 0.85f, 1);
    private float outlineWidth = 3;
    private GameObject currentSelectedPlayer;
    private Camera _mainCam;
    private bool localPlayerSpawned;

    private void Awake()
    {
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned,
            HandleLocalPlayerObjectSpawnedEvent);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed,
            HandleLocalPlayerObjectDestroyedEvent);
    }

    // Update is called once per frame
    private void Update()
    {
        if (!localPlayerSpawned)
            return;

        // The camera is looked up again whenever the cached one is gone or disabled, so it always
        // follows whatever Camera.main returns now.
        if (_mainCam == null || !_mainCam.isActiveAndEnabled)
            _mainCam = Camera.main;
        if (_mainCam == null)
            return;

        // Cast Ray from Mouse position to target location
        Ray ray = _mainCam.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out RaycastHit hit, raycastDistance, objectLayerMask))
        {
            // A hit only selects when nothing is selected yet. Moving from one player straight
            // onto another keeps the first one outlined until the ray hits nothing on the mask.
            if (!currentSelectedPlayer && !IsLocalPlayer(hit.collider.gameObject))
            {
                currentSelectedPlayer = hit.collider.gameObject;
                AddPlayerOutline();
                ShowPlayerTag();
            }
        }
        else
        {
            // Tag and outline are removed before the reference is cleared, because both helpers
            // find their target through currentSelectedPlayer.
            HidePlayerTag();
            RemovePlayerOutline();

            if (currentSelectedPlayer)
                currentSelectedPlayer = null;
        }
    }

    private bool IsLocalPlayer(GameObject hitObject)
    {
        // Expects every object on the mask to carry a PlayerComponent.
        return hitObject.GetComponent<PlayerComponent>().isLocalPlayer;
    }

    private void AddPlayerOutline()
    {
        if (currentSelectedPlayer != null)
        {
            var outliner = currentSelectedPlayer.AddComponent<Outline>();
            if (!outliner) return;

            outliner.OutlineMode = Outline.Mode.OutlineVisible;
            outliner.OutlineColor = outlineColor;
            outliner.OutlineWidth = outlineWidth;
        }
    }

    private void RemovePlayerOutline()
    {
        // Remove the outline component from the currently selected player if it exists.
        if (currentSelectedPlayer != null) Destroy(currentSelectedPlayer.GetComponent<Outline>());
    }

    private void ShowPlayerTag()
    {
        if (currentSelectedPlayer != null)
        {
            var plComponent = currentSelectedPlayer.GetComponent<PlayerComponent>();
            plComponent.usernameText.text = plComponent.username;
            var usernameTransform = plComponent.usernameText.transform.parent;
            // The tag's parent is moved, not the text itself. It is made visible by setting its
            // CanvasGroup alpha to 1, and HidePlayerTag sets it back to 0.
            usernameTransform.position = FindHighestYVert();
            usernameTransform.GetComponent<CanvasGroup>().alpha = 1;
        }
    }

    private void HidePlayerTag()
    {
        if (currentSelectedPlayer != null)
            currentSelectedPlayer.GetComponent<PlayerComponent>().usernameText.transform.parent.GetComponent<
                CanvasGroup>().alpha = 0;
    }

    private void HandleLocalPlayerObjectSpawnedEvent(object obj)
    {
        localPlayerSpawned = true;
    }

    private void HandleLocalPlayerObjectDestroyedEvent(object obj)
    {
        localPlayerSpawned = false;
    }

    private Vector3 FindHighestYVert()
    {
        if (currentSelectedPlayer != null)
        {
            // Takes the top corner of the shared mesh's local bounds, converts it to world space
            // and keeps only its height. x and z are replaced by the player's own position so the
            // tag sits centred above them, raised by playerTagYOffset; a bounds top at world y 1.8
            // gives a tag at y 2.1.
            var ren = currentSelectedPlayer.GetComponentInChildren<SkinnedMeshRenderer>();
            var vertice = ren.sharedMesh.bounds.max;
            var localToWorldMatrix = ren.transform.localToWorldMatrix;
            var worldVert = localToWorldMatrix.MultiplyPoint3x4(vertice);
            worldVert.x = currentSelectedPlayer.transform.position.x;
            worldVert.z = currentSelectedPlayer.transform.position.z;
            worldVert.y += playerTagYOffset;
            return worldVert;
        }

        return Vector3.zero;
    }
}
