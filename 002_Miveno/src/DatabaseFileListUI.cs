using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window listing the backend's media files as DatabaseFile rows (the library's Dokumente tab
/// opens it). The selected row's id (-1 none, -2 a custom URL) is the file linked to the next
/// clicked asset-library object; with the delete toggle on, a click removes an object's link
/// instead. Selecting a file and the delete toggle exclude each other, and closing the window ends
/// both.
/// </summary>
public class DatabaseFileListUI : UIWindow
{
    public static DatabaseFileListUI Instance;

    [SerializeField] private DatabaseFile databaseFilePrefab;
    [SerializeField] private Transform fileListContent;
    [SerializeField] private Toggle deleteFileAssignmentToggle;

    private readonly List<DatabaseFile> fileEntries = new List<DatabaseFile>();
    private int activeId = -1;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    private void Start()
    {
        deleteFileAssignmentToggle.onValueChanged.AddListener(isOn =>
        {
            if (isOn)
            {
                SetActiveId(-1);
            }
        });
    }

    /// <summary>Adds a row for each media object of the backend at baseUrl that is not listed yet, so a
    /// reload keeps the rows and the selection there are.</summary>
    public void ShowFiles(string baseUrl, List<MediaObject> media)
    {
        foreach (MediaObject item in media)
        {
            int id = int.Parse(Path.GetFileName(item.id));
            if (GetDatabaseFile(id) != null)
            {
                continue;
            }
            DatabaseFile row = Instantiate(databaseFilePrefab, fileListContent);
            row.name = Path.GetFileName(item.contentUrl);
            row.SetValues(id, baseUrl + "/" + item.contentUrl,
                Path.GetFileNameWithoutExtension(item.contentUrl), Path.GetExtension(item.contentUrl).TrimStart('.'), false);
            fileEntries.Add(row);
        }
    }

    /// <summary>Opens the list with the backend's files of now, or closes it and ends the selection and the delete mode.</summary>
    public void ToggleDatabaseFileListUI()
    {
        if (Active)
        {
            SetActiveId(-1);
            deleteFileAssignmentToggle.isOn = false;
            Deactivate();
        }
        else
        {
            Activate();
            DatabaseFileAccessManager.Instance.ReloadMediaList();
        }
    }

    /// <summary>True while the window shows the file list (it is open).</summary>
    public bool IsDisplayingFileList()
    {
        return Active;
    }

    /// <summary>Selects the file of that id (-1: none) and deselects the other rows; a file ends the delete mode.</summary>
    public void SetActiveId(int id)
    {
        activeId = id;
        if (id != -1)
        {
            deleteFileAssignmentToggle.isOn = false;
        }
        foreach (DatabaseFile entry in fileEntries)
        {
            if (entry != null && entry.GetMediaId() != id)
            {
                entry.DeselectButton();
            }
        }
    }

    public bool IsDbFileSelected()
    {
        return activeId != -1;
    }

    /// <summary>The selected row, or null.</summary>
    public DatabaseFile GetActiveDbFile()
    {
        return GetDatabaseFile(activeId);
    }

    /// <summary>The row of that media id, or null.</summary>
    public DatabaseFile GetDatabaseFile(int id)
    {
        return fileEntries.Find(entry => entry != null && entry.GetMediaId() == id);
    }

    /// <summary>True while a click on an object removes its file link instead of setting one.</summary>
    public bool IsDeleteFileAssignmentActive()
    {
        return deleteFileAssignmentToggle.isOn;
    }

    /// <summary>Called by the object whose file link was removed: the delete mode ends.</summary>
    public void FileAssignmentDeleted()
    {
        deleteFileAssignmentToggle.isOn = false;
    }
}
