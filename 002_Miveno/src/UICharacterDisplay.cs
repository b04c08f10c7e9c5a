/*
 * Fills one character card. It stores a prefab and sets the name and description texts. It then
 * moves a preview object named after the prefab from a content area into the card and lays the
 * card out by hand, sizing it to its text. Finally, it makes the card's own Button dispatch a
 * global spawn event carrying the prefab. Init(contentArea) needs the prefab set first, either
 * serialized or through the four-argument overload. IsInitialized becomes true only after the
 * whole setup has run.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Clean UI component responsible for displaying a single character preview.
/// Handles character preview image, name and description.
/// </summary>
public class UICharacterDisplay : MonoBehaviour
{
    /// <summary>
    /// Appended to the prefab name to find the preview child, for example "Robot" becomes
    /// "Robot_Preview".
    /// </summary>
    private const string PREVIEW_SUFFIX = "_Preview";

    [Header("UI Components")]
    [SerializeField] private Transform previewContainer;
    [SerializeField] private TextMeshProUGUI headerText;
    [SerializeField] private TextMeshProUGUI descriptionText;

    [Header("Character")]
    [SerializeField] private GameObject assetLibraryPrefab;

    /// <summary>
    /// Together with the two fields below, this centres the preview inside its container at 90 by
    /// 90 units.
    /// </summary>
    private Vector3 previewPosition = Vector3.zero;
    private Vector2 previewSize = new Vector2(90f, 90f);
    private Vector2 previewAnchorAndPivot = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Fixed layout sizes in UI units: a card 540 wide, a 100-unit preview square and a 440-wide
    /// text box with 14/10 padding.
    /// </summary>
    private const float CardWidth = 540f;
    private const float PreviewSide = 100f;
    private const float BoxWidth = 440f;
    private const float BoxPadX = 14f;
    private const float BoxPadY = 10f;
    private const float HeaderDescGap = 4f;
    private const int MaxDescriptionLines = 5;

    // Public access
    public string Header => headerText != null ? headerText.text : string.Empty;
    public string Description => descriptionText != null ? descriptionText.text : string.Empty;
    public bool IsInitialized { get; private set; }
    public GameObject AssetLibraryPrefab => assetLibraryPrefab;

    #region Unity Lifecycle

    private void Awake()
    {
        ValidateComponents();
    }

    private void OnDestroy()
    {
        RemoveButtonListeners();
    }

    private void ValidateComponents()
    {
        if (previewContainer == null)
        {
            Debug.LogError($"previewContainer not found in {name}", this);
        }

        if (headerText == null)
        {
            Debug.LogError($"headerText not found in {name}", this);
        }

        if (descriptionText == null)
        {
            Debug.LogError($"descriptionText not found in {name}", this);
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Texts are set before Init so ApplyCleanLayout measures the new header and description.
    /// </summary>
    public void Init(GameObject prefab, string header, string description, Transform contentArea)
    {
        assetLibraryPrefab = prefab;
        UpdateDisplayTexts(header, description);
        Init(contentArea);
    }

    /// <summary>
    /// Either early return leaves IsInitialized false and adds no click listener.
    /// </summary>
    public void Init(Transform contentArea)
    {
        if (contentArea == null)
        {
            Debug.LogError("Cannot initialize: contentArea is null", this);
            return;
        }

        if (assetLibraryPrefab == null)
        {
            Debug.LogError("Cannot initialize: assetLibraryPrefab is null", this);
            return;
        }

        SetupPreviewImage(contentArea);
        ApplyCleanLayout();
        AddButtonListeners();
        IsInitialized = true;
    }

    public void UpdateDisplayTexts(string header, string description)
    {
        if (headerText != null)
        {
            headerText.text = header ?? string.Empty;
        }

        if (descriptionText != null)
        {
            descriptionText.text = description ?? string.Empty;
        }
    }

    #endregion

    #region Preview Management

    /// <summary>
    /// Transform.Find looks only at direct children of contentArea; a missing preview is only
    /// warned about, and layout still proceeds.
    /// </summary>
    private void SetupPreviewImage(Transform contentArea)
    {
        string previewObjectName = GetPreviewObjectName();
        Transform previewObject = contentArea.Find(previewObjectName);

        if (previewObject != null)
        {
            Debug.Log("Started MovePreivew");
            StartCoroutine(MovePreviewToContainer(previewObject));
        }
        else
        {
            Debug.LogWarning($"Preview object '{previewObjectName}' not found in content area", this);
        }
    }

    private string GetPreviewObjectName()
    {
        return assetLibraryPrefab.name + PREVIEW_SUFFIX;
    }

    /// <summary>
    /// There is no yield return, so the whole body runs inside the StartCoroutine call.
    /// </summary>
    private IEnumerator MovePreviewToContainer(Transform previewObject)
    {
        if (previewContainer == null)
        {
            Debug.LogError("Cannot move preview: previewContainer is null", this);
            yield break;
        }

        // SetParent keeps the world position by default; ConfigurePreviewPosition then overrides
        // it.
        previewObject.SetParent(previewContainer);
        ConfigurePreviewPosition(previewObject.gameObject);
    }

    private void ConfigurePreviewPosition(GameObject previewObject)
    {
        RectTransform rectTransform = previewObject.GetComponent<RectTransform>();

        if (rectTransform == null)
        {
            Debug.LogWarning($"Preview object '{previewObject.name}' does not have a RectTransform component", this);
            return;
        }
        // Centre anchors and pivot with a zero local position put the preview's centre on the
        // container's centre.
        rectTransform.anchorMax = previewAnchorAndPivot;
        rectTransform.anchorMin = previewAnchorAndPivot;
        rectTransform.pivot = previewAnchorAndPivot;
        rectTransform.localPosition = previewPosition;
        rectTransform.sizeDelta = previewSize;
    }

    // Lays the card out so the character name (header) and the description don't
    // overlap:
    // - Sizes the card to the header plus a height-capped wrapped description.
    // - The header is a single line (no wrap) and the description is capped to
    //   MaxDescriptionLines, so they can't run into each other.
    // - Preview, text box, header and description are placed at fixed positions.
    private void ApplyCleanLayout()
    {
        if (headerText == null || descriptionText == null)
        {
            return;
        }

        // Expects the hierarchy card, then text box, then stack, then header. If any level is
        // missing, the layout is skipped silently.
        RectTransform stackRect = headerText.rectTransform.parent as RectTransform;
        RectTransform textBox = stackRect != null ? stackRect.parent as RectTransform : null;
        RectTransform card = textBox != null ? textBox.parent as RectTransform : null;
        RectTransform cardSelf = transform as RectTransform;

        if (stackRect == null || textBox == null || card == null || cardSelf == null)
        {
            return;
        }

        // The text stack is positioned by hand below, so its layout group is turned off.
        VerticalLayoutGroup vertical = stackRect.GetComponent<VerticalLayoutGroup>();
        if (vertical != null)
        {
            vertical.enabled = false;
        }

        // 440 - 2 * 14 = 412 units of width for the header and description.
        float contentWidth = BoxWidth - 2f * BoxPadX;

        headerText.fontStyle |= FontStyles.Bold;
        headerText.enableWordWrapping = false;
        headerText.overflowMode = TextOverflowModes.Ellipsis;
        headerText.alignment = TextAlignmentOptions.TopLeft;

        // "A" stands in for an empty header so it still reserves one line of height.
        string headerSample = string.IsNullOrEmpty(headerText.text) ? "A" : headerText.text;
        float headerHeight = Mathf.Ceil(headerText.GetPreferredValues(headerSample, contentWidth, 0f).y);

        descriptionText.enableWordWrapping = true;
        descriptionText.overflowMode = TextOverflowModes.Ellipsis;
        descriptionText.alignment = TextAlignmentOptions.TopLeft;

        float descriptionHeight = 0f;
        if (!string.IsNullOrEmpty(descriptionText.text))
        {
            // "Ag" has both an ascender and a descender, giving one full line height; the cap is
            // five times that.
            float singleLineHeight = descriptionText.GetPreferredValues("Ag", contentWidth, 0f).y;
            // Example: a line height of 20 and a preferred height of 130 give min(130, 100) = 100,
            // then ceil and + 1 = 101.
            descriptionHeight = Mathf.Ceil(Mathf.Min(descriptionText.GetPreferredValues(descriptionText.text, contentWidth, 0f).y, MaxDescriptionLines * singleLineHeight)) + 1f;
        }

        // Example: header 24 and description 101 give 10 + 24 + 4 + 101 + 10 = 149.
        float textHeight = BoxPadY + headerHeight + HeaderDescGap + descriptionHeight + BoxPadY;
        // The box is at least 95 tall and the card at least 100, and 5 taller than the box. A 149
        // box gives a 154 card; an empty description gives 48, raised to a 95 box and a 100 card.
        float boxHeight = Mathf.Max(95f, textHeight);
        float cardHeight = Mathf.Max(PreviewSide, boxHeight + 5);

        cardSelf.sizeDelta = new Vector2(CardWidth, cardHeight);
        card.sizeDelta = new Vector2(card.sizeDelta.x, cardHeight);

        RectTransform previewRect = previewContainer as RectTransform;
        if (previewRect != null)
        {
            previewRect.anchorMax = new Vector2(0f, 1f);
            previewRect.anchorMin = new Vector2(0f, 1f);
            previewRect.pivot = new Vector2(0.5f, 0.5f);
            previewRect.sizeDelta = new Vector2(PreviewSide, PreviewSide);
            // The preview is centred 50 from the left edge and halfway down, so its 100 width
            // spans 0 to 100.
            previewRect.anchoredPosition = new Vector2(50f, -cardHeight * 0.5f);
        }

        // Stack header and description in known spots instead of relying on a
        // layout group.
        textBox.anchorMax = new Vector2(0f, 1f);
        textBox.anchorMin = new Vector2(0f, 1f);
        textBox.pivot = new Vector2(0.5f, 0.5f);
        textBox.sizeDelta = new Vector2(BoxWidth, boxHeight);
        // Centred at x 320, the 440-wide box spans 100 to 540, just right of the preview and
        // ending at the card width.
        textBox.anchoredPosition = new Vector2(320f, -cardHeight * 0.5f);

        stackRect.anchorMax = new Vector2(0.5f, 0.5f);
        stackRect.anchorMin = new Vector2(0.5f, 0.5f);
        stackRect.pivot = new Vector2(0.5f, 0.5f);
        // The stack fills the box minus the vertical padding and is 412 wide, leaving 14 units at
        // each side.
        stackRect.sizeDelta = new Vector2(contentWidth, boxHeight - 2 * BoxPadY);
        stackRect.anchoredPosition = Vector2.zero;

        RectTransform headerOut = headerText.rectTransform;
        headerOut.anchorMax = new Vector2(0f, 1f);
        headerOut.anchorMin = new Vector2(0f, 1f);
        headerOut.pivot = new Vector2(0f, 1f);
        headerOut.sizeDelta = new Vector2(contentWidth, headerHeight);
        headerOut.anchoredPosition = Vector2.zero;

        RectTransform descriptionOut = descriptionText.rectTransform;
        descriptionOut.anchorMax = new Vector2(0f, 1f);
        descriptionOut.anchorMin = new Vector2(0f, 1f);
        descriptionOut.pivot = new Vector2(0f, 1f);
        descriptionOut.sizeDelta = new Vector2(contentWidth, descriptionHeight);
        // The description's top edge sits below the header by HeaderDescGap.
        descriptionOut.anchoredPosition = new Vector2(0f, -(headerHeight + HeaderDescGap));
    }

    #endregion

    #region Event Handlers

    // The card itself is the place button.
    private void AddButtonListeners()
    {
        // Removing before adding keeps a repeated Init from registering the handler twice.
        Button placeButton = GetComponent<Button>();
        if (placeButton != null)
        {
            placeButton.onClick.RemoveListener(OnPlaceCharacterClicked);
            placeButton.onClick.AddListener(OnPlaceCharacterClicked);
        }
    }

    private void RemoveButtonListeners()
    {
        Button placeButton = GetComponent<Button>();
        if (placeButton != null)
        {
            placeButton.onClick.RemoveListener(OnPlaceCharacterClicked);
        }
    }

    private void OnPlaceCharacterClicked()
    {
        // The prefab travels as the event payload.
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.SpawnPlacementTestPrefab, assetLibraryPrefab);
    }

    #endregion
}
