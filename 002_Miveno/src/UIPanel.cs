/*
 * A UIWindow that also carries the PanelID UIPanelManager finds it by.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class UIPanel : UIWindow
{
    public PanelID PanelID;
}
