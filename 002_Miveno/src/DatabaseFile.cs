/*
 * A UI row for one media entry in a database file list. SetValues fills the stored fields and
 * their labels, maps the extension to a billboard sprite type, and flags "mp4" entries: they get a
 * warning colour and a visible warning label, and their click handler is removed. Clicking a row
 * toggles its selection, repaints it, and reports either its mediaId or -1 to the
 * DatabaseFileListUI singleton. SetAlpha shows or hides the labels by snapping their opacity to
 * fully on or fully off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class DatabaseFile : MonoBehaviour
{
    #region Private variables

    /// <summary>
    /// Shown in the UIId label; custom-URL entries store -2 here, and selecting the row reports
    /// this value to the list.
    /// </summary>
    private int mediaId = 0;

    private string fileUrl = null;

    private string fileName = null;

    private string fileExtension = null;

    /// <summary>
    /// Recomputed from the extension each time SetFileExtension runs.
    /// </summary>
    private BillboardSpriteType billboardSpriteType;

    /// <summary>
    /// Only ExtensionWarning sets this, and nothing here clears it again.
    /// </summary>
    private bool containsUnsupportedType = false;

    [Header("Text Objects")]
    [SerializeField]
    private TMP_Text UIId;

    [SerializeField]
    private TMP_Text UIFileName;

    [SerializeField]
    private TMP_Text UIFileExtension;

    [SerializeField]
    private TMP_Text UIFileExtensionWarning;

    [Header("Colors")]
    [SerializeField]
    private Color blackColor;
    [SerializeField]
    private Color whiteColor;
    [SerializeField]
    private Color UnsupportedTypeColor;
    /// <summary>
    /// Scratch colour shared by SetTextColor and SetAlpha.
    /// </summary>
    private Color color;

    [Header("Background")]
    [SerializeField]
    private Image background;

    [Header("Button")]
    [SerializeField]
    private Button dbFileButton;
    /// <summary>
    /// Clicks toggle this flag; DeselectButton clears it and repaints, while IsSelected(bool)
    /// changes it without repainting.
    /// </summary>
    private bool selected = false;

    private bool isCustomUrl = false;
    #endregion

    /// <summary>
    /// Subscribe to button
    /// </summary>
    private void Awake()
    {
        // The listener is added here so that ExtensionWarning can remove it later for unsupported
        // entries.
        dbFileButton.onClick.AddListener(DbFileButtonClicked);
    }


    /// <summary>
    /// Checks if the database file is valid
    /// </summary>
    public bool IsValidDatabaseFile()
    {
        // Custom-URL entries only need a URL. Other entries need a URL, a name and an extension,
        // and each missing one is logged on its own before the method returns false.
        if (isCustomUrl == false)
        {
            if ((fileUrl != null) && (fileName != null) && (fileExtension != null))
            {
                return true;
            }
            else
            {
                if (fileUrl == null)
                {
                    Debug.LogError(string.Format("DatabaseFile with mediaId {0}: url == null", mediaId));
                }
                if (fileName == null)
                {
                    Debug.LogError(string.Format("DatabaseFile with mediaId {0}: fileName == null", mediaId));
                }
                if (fileExtension == null)
                {
                    Debug.LogError(string.Format("DatabaseFile with mediaId {0}: fileExtension == null", mediaId));
                }
                return false;
            }
        }
        else
        {
            if (fileUrl != null)
            {
                return true;
            }
            else
            {
                if (fileUrl == null)
                {
                    Debug.LogError(string.Format("DatabaseURLFile with mediaId {0}: url == null", mediaId));
                }
                return false;
            }
        }
    }

    #region Setter and Getter
    /// <summary>
    /// The custom flag and id are set first, then the text fields, then the warning check on the
    /// extension; for example, (7, url, name, "png", true) shows id -2.
    /// </summary>
    public void SetValues(int id, string url, string name, string extension, bool customUrl)
    {
        if (customUrl == false)
        {
            IsCustomUrl(false);
            SetMediaId(id);
        }
        else
        {
            IsCustomUrl(true);
            SetMediaId(-2);
        }
        SetFileUrl(url);
        SetFileName(name);
        SetFileExtension(extension);
        ExtensionWarning(extension);
    }
    private void ExtensionWarning(string extension)
    {
        // The match is exact and case-sensitive, so "MP4" is not flagged; a flagged row can no
        // longer be clicked.
        if (extension == "mp4")
        {
            containsUnsupportedType = true;
            SetTextColor(UIId, UnsupportedTypeColor);
            SetTextColor(UIFileName, UnsupportedTypeColor);
            SetTextColor(UIFileExtension, UnsupportedTypeColor);
            dbFileButton.onClick.RemoveListener(DbFileButtonClicked);
            UIFileExtensionWarning.gameObject.SetActive(true);
        }
    }    
    public void DbFileButtonClicked()
    {
        ToggleSelectedState();
        ChangeHighlight();
    }
    private void ToggleSelectedState()
    {
        if (selected)
        {
            selected = false;
            // -1 tells the list that no file is active.
            DatabaseFileListUI.Instance.SetActiveId(-1);
            return;
        }
        selected = true;
        // Only this row's state and id change here; other rows are not deselected by this method.
        DatabaseFileListUI.Instance.SetActiveId(mediaId);
    }
    public void DeselectButton()
    {
        selected = false;
        ChangeHighlight();
    }
    /// <summary>
    /// A selected row has a white background with black text; an unselected row is the inverse.
    /// </summary>
    private void ChangeHighlight()
    {
        if (selected)
        {
            background.color = whiteColor;
            SetTextColor(UIId, blackColor);
            SetTextColor(UIFileName, blackColor);
            SetTextColor(UIFileExtension, blackColor);
        }
        else
        {
            background.color = blackColor;
            SetTextColor(UIId, whiteColor);
            SetTextColor(UIFileName, whiteColor);
            SetTextColor(UIFileExtension, whiteColor);
        }
    }
    private void SetTextColor(TMP_Text text, Color newColor)
    {
        // Forcing alpha to 1 means any recolour undoes an earlier SetAlpha that hid the text.
        color = newColor;
        color.a = 1;
        text.color = color;
    }
    private void SetAlpha(TMP_Text text, float alpha)
    {
        // Null labels are skipped, so a missing label does not stop the other labels from fading.
        if(text == null) { return; }

        color = text.color;
        color.a = alpha;
        text.color = color;
    }
    public void SetAlpha(float alpha)
    {
        // Clamps, then snaps to all or nothing: 0.49 becomes 0 (hidden) and 0.5 becomes 1; the
        // background is left unchanged.
        var fadeValue = Mathf.Clamp01(alpha);
        fadeValue = fadeValue >= 0.5 ? 1 : 0;
        SetAlpha(UIId, fadeValue);
        SetAlpha(UIFileName, fadeValue);
        SetAlpha(UIFileExtension, fadeValue);
        SetAlpha(UIFileExtensionWarning, fadeValue);
    }
    public int GetMediaId()
    {
        return mediaId;
    }
    public void SetMediaId(int id)
    {
        mediaId = id;
        UIId.text = mediaId.ToString();
    }
    public string GetFileUrl()
    {
        return fileUrl;
    }
    public void SetFileUrl(string url)
    {
        fileUrl = url;
    }
    public string GetFileName()
    {
        return fileName;
    }
    public void SetFileName(string name)
    {
        fileName = name;
        UIFileName.text = fileName;
    }
    public string GetFileExtension()
    {
        return fileExtension;
    }
    public void SetFileExtension(string extension)
    {
        fileExtension = extension;
        UIFileExtension.text = fileExtension;
        // Keeps the sprite type in step with every extension change.
        billboardSpriteType = BillboardSpriteTypeFor(fileExtension);
    }
    private BillboardSpriteType BillboardSpriteTypeFor(string extension)
    {
        // Matching is case-sensitive: "WebM" maps to video, but "webm" or "JPG" fall through to
        // defaultFile. Common domain endings map to web, as does "url".
        switch (extension)
        {
            case "mp4":
                return BillboardSpriteType.video;
            case "WebM":
                return BillboardSpriteType.video;

            case "mp3":
                return BillboardSpriteType.audio;

            case "txt":
                return BillboardSpriteType.text;

            case "jpg":
            case "jpeg":
            case "png":
                return BillboardSpriteType.image;

            case "pdf":
                return BillboardSpriteType.pdf;

            case "url":
                return BillboardSpriteType.web;

            case "web":
            case "com":
            case "org":
            case "gov":
            case "edu":
            case "net":
            case "de":
                return BillboardSpriteType.web;

            default:
                return BillboardSpriteType.defaultFile;
        }
    }
    public BillboardSpriteType GetBillboardSpriteType()
    {
        return billboardSpriteType;
    }
    public bool IsSelected()
    {
        return selected;
    }
    /// <summary>
    /// Sets the flag without calling ChangeHighlight, so the row's colours can differ from its
    /// state until the next repaint.
    /// </summary>
    public void IsSelected(bool state)
    {
        selected = state;
    }
    public bool IsCustomUrl()
    {
        return isCustomUrl;
    }
    public void IsCustomUrl(bool state)
    {
        isCustomUrl = state;
    }
    #endregion
}
