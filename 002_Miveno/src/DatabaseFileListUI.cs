using System.Collections.Generic;

/// <summary>
/// Window listing the backend's media files as DatabaseFile rows. The selected row's id (-1 none,
/// -2 a custom URL) is the file linked to the next clicked asset-library object.
/// </summary>
public class DatabaseFileListUI : UIWindow
{
    public static DatabaseFileListUI Instance;

    private readonly List<DatabaseFile> fileEntries = new List<DatabaseFile>();
    private int activeId = -1;
    private bool deleteFileAssignmentActive;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    public void ToggleDatabaseFileListUI()
    {
        if (Active)
            Deactivate();
        else
            Activate();
    }

    /// <summary>True while the window shows the file list.</summary>
    public bool IsDisplayingFileList()
    {
        return Active;
    }

    public void SetActiveId(int id)
    {
        activeId = id;
    }

    public bool IsDbFileSelected()
    {
        return activeId != -1;
    }

    /// <summary>The selected row, or null.</summary>
    public DatabaseFile GetActiveDbFile()
    {
        return fileEntries.Find(entry => entry != null && entry.GetMediaId() == activeId);
    }

    /// <summary>True while a click on an object removes its file link instead of setting one.</summary>
    public bool IsDeleteFileAssignmentActive()
    {
        return deleteFileAssignmentActive;
    }

    /// <summary>Called by the object whose file link was removed.</summary>
    public void FileAssignmentDeleted()
    {
    }
}
