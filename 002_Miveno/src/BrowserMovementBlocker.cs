/*
 * Blocks player movement and camera zoom while a browser panel has focus. A pointer-down on any
 * blocker sets one static focus flag shared by all blockers. A left click that lands on no blocker
 * clears the flag, and so does disabling the blocker that took focus. Each change is passed to
 * SimplePlayerMovement when an instance exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class BrowserMovementBlocker : MonoBehaviour, IPointerDownHandler
{
    private static bool isBrowserFocused = false;
    private static BrowserMovementBlocker currentFocusSource = null;
    /// <summary>
    /// Reused for every raycast, so a click does not allocate a new list.
    /// </summary>
    private static readonly List<RaycastResult> raycastResults = new List<RaycastResult>(); // Reuse this list

    public void OnPointerDown(PointerEventData eventData)
    {
        currentFocusSource = this;
        SetBrowserFocused(true);
    }

    void LateUpdate()
    {
        // Every blocker's LateUpdate runs this test, but SetBrowserFocused ignores repeated
        // values, so movement is unblocked only once.
        if (isBrowserFocused && Input.GetMouseButtonDown(0) && !IsPointerOverBrowser())
        {
            SetBrowserFocused(false);
        }
    }

    void OnDisable()
    {
        // Only the blocker that was pressed last releases focus; disabling any other blocker
        // leaves the flag set.
        if (currentFocusSource == this)
        {
            currentFocusSource = null;
            SetBrowserFocused(false);
        }
    }

    private static bool IsPointerOverBrowser()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null) return false;

        PointerEventData pointerEventData = new PointerEventData(eventSystem)
        {
            position = Input.mousePosition
        };

        raycastResults.Clear();
        eventSystem.RaycastAll(pointerEventData, raycastResults);

        foreach (RaycastResult result in raycastResults)
        {
            // A hit on a child graphic of a blocker counts, as its pointer-down reaches the blocker.
            if (result.gameObject.GetComponentInParent<BrowserMovementBlocker>() != null)
            {
                return true;
            }
        }

        return false;
    }

    private static void SetBrowserFocused(bool focused)
    {
        if (isBrowserFocused == focused) return;

        isBrowserFocused = focused;

        if (SimplePlayerMovement.Instance != null)
        {
            SimplePlayerMovement.Instance.BlockMovement(focused);
            SimplePlayerMovement.Instance.BlockCameraZoom(focused);
        }
    }
}
