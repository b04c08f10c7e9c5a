/*
 * Copies the text currently shown in a TextMeshPro field to the system clipboard whenever the
 * assigned button is clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CopyToClipboard : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI textfield;
    [SerializeField] private Button copyButton;

    private void Awake() {
        copyButton.onClick.AddListener(Copy);
    }

    private void Copy()
    {
        GUIUtility.systemCopyBuffer = textfield.text;
    }
}
