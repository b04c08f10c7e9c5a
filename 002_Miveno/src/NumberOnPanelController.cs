using TMPro;
using UnityEngine;

/// <summary>The number label of a browser panel.</summary>
public class NumberOnPanelController : MonoBehaviour
{
    [SerializeField] private TMP_Text vuplexNumberText;

    public TMP_Text getVuplexNumberText() => vuplexNumberText;
}
