using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The colour picker the colouring rows share: a button per preset colour of its ColorVariants
/// previews that colour on the row it was opened for. FinishColoring commits the previews; closing
/// the picker drops the ones not yet committed.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    [SerializeField] private ColorVariants colorVariants;
    [SerializeField] private Transform colorButtonArea;
    [SerializeField] private Button colorButtonPrefab;

    /// <summary>The row the picker is open for.</summary>
    private UIColorableItem currentItem;

    private void Awake()
    {
        for (int i = 0; i < colorVariants.colors.Count; i++)
        {
            Color color = colorVariants.colors[i];
            Button button = Instantiate(colorButtonPrefab, colorButtonArea);
            button.name = "ColorVariant" + (i + 1);
            button.GetComponent<Image>().color = color;
            button.GetComponentInChildren<TMP_Text>().text = string.Format("#{0:X2}{1:X2}{2:X2}",
                Mathf.RoundToInt(color.r * 255), Mathf.RoundToInt(color.g * 255), Mathf.RoundToInt(color.b * 255));
            button.onClick.AddListener(() => PreviewColor(color));
        }
    }

    /// <summary>
    /// Opens the picker for a row; its colour buttons now preview on that row.
    /// </summary>
    public void Activate(UIColorableItem item)
    {
        currentItem = item;
    }

    private void PreviewColor(Color color)
    {
        if (currentItem != null)
        {
            currentItem.ColorItem(color, false, true);
        }
    }

    /// <summary>
    /// Closes the picker: the previews not yet committed go back to the synced colours, while the
    /// colours FinishColoring has just committed stay.
    /// </summary>
    public static void CancelColoring()
    {
        foreach (ColorablePart part in FindObjectsOfType<ColorablePart>())
        {
            part.CancelTemporaryColoring();
        }

        GameObject picker = ColoringUIManager.Instance.GetColorPicker();
        picker.GetComponent<ColorPicker>().currentItem = null;
        picker.SetActive(false);
    }
}
