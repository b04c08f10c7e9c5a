using UnityEngine;

/*
 * A component designed to group information together.
 * For instance, group a set of Vuplex Browsers using the same definitions. Currently Used by Whiteboard Rooms
 */
public class VuplexGroupInfo : MonoBehaviour
{
    /// <summary>
    /// Different groups must use different values, because the index picks the browser.
    /// </summary>
    [Tooltip("Index to identify which CanvasWebViewPrefabViewX to use.")]
    public int canvasIndexNumber;
}
