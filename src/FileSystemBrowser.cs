using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A generic directory/file browser for in-game use</summary>
public class FileSystemBrowser
{

    public Texture2D fileTexture;
    private Texture2D dirTexture;
    private Texture2D dirUpTexture;
    private Texture2D driveTexture;
    private Texture2D dirTexture_special;
    private GUISkin skin;

    public GUIStyle fileStyle = new GUIStyle();
    private GUIStyle dirStyle = new GUIStyle();

    public DirectoryInfo currentDir;
    public string filePattern = "*.*";
    public bool relativePathsOnly;

    //scrollView and view position
    private Vector2 scrollPosition = Vector2.zero;

    private Rect treeboxrect = new Rect();

    private Stack<DirectoryInfo> dirHist = new Stack<DirectoryInfo>();
    private Stack<DirectoryInfo> textHist = new Stack<DirectoryInfo>();
    private Stack<DirectoryInfo> currHistStack;

    public modes mode;

    /// <summary>
    /// Modes the file system browser can work in.
    /// </summary>
    public enum modes 
    {
        /// <summary>
        /// File- and directory-selection (referred to as FileSystemEntry).
        /// </summary>
        FILES_AND_DIRECTORIES,
        /// <summary>
        /// File-only selection.
        /// </summary>
        FILES_ONLY,
        /// <summary>
        /// Directory-only selection.
        /// </summary>
        DIRECTORIES_ONLY
    };

    public FileSystemBrowser()
    {

        this.fileTexture = FilesMenue.fileTexture;
        this.dirTexture = FilesMenue.dirTexture;
        this.fileStyle = FilesMenue.fileStyle;
        this.dirStyle = FilesMenue.dirStyle;
        this.dirTexture_special = FilesMenue.dirTexture_special;
        this.dirUpTexture = Resources.Load("Icons/folder_up") as Texture2D;
        this.driveTexture = Resources.Load("Icons/drive") as Texture2D;
        this.currentDir = new DirectoryInfo(Application.dataPath);

        currHistStack = dirHist;

    }

    /// <param name="height"> scrollview height</param>
    /// <param name="width">scrollview width</param>
    public void run (GUISkin _skin, float height, float width) {
        this.skin = _skin;

        GUILayout.BeginVertical();

        // A null or deleted current directory shows only the drive list, and BeginVertical is
        // closed here because the method returns early.
        if (currentDir == null || !currentDir.Exists)
        {
            GUILayout.Space(5f);
            DriveBrowser();
            GUILayout.Space(15f);
            GUILayout.EndVertical();
            // Leaving the missing directory climbs to the nearest existing ancestor for the next
            // frame; a path with no existing ancestor ends as null, which keeps showing the drive
            // list.
            while (currentDir != null && !currentDir.Exists)
            {
                currentDir = currentDir.Parent;
            }
            return;
        }

        GUILayout.BeginHorizontal();
        showDirTree = GUILayout.Toggle(showDirTree, new GUIContent(currentDir.Name, dirTexture), skin.textField, GUILayout.ExpandWidth(true));
        // Back is offered only with at least two entries, since the top of the stack is the
        // directory now shown.
        if (currHistStack.Count>1 && GUILayout.Button(Ba_TextFromCSV.getMsgText("back")))
        {
            History();
        }
        GUILayout.EndHorizontal();
        
        if (showDirTree)
        {
            DirectoryTreeBrowser();
        }

        GUILayout.Space(10f);
        scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(width), GUILayout.Height(height));

        if (mode != modes.FILES_ONLY)
        {
            if (currentDir != null)
            {
                DirectoryBrowser();
            }
            else
            {
                DriveBrowser();
            }
            
        }
        else
        {
            FileBrowser(currentDir);
        }

        GUILayout.EndScrollView();

        GUILayout.EndVertical();
    }

    /// <summary>Create the local drives browser.</summary>
    private void DriveBrowser()
    {
        string label;
        foreach (string d in Directory.GetLogicalDrives())
        {
            if (Directory.Exists(d))
            {

                label = "Drive " + d;
                if (GUILayout.Button(new GUIContent(label, driveTexture), dirStyle))
                {
                    setCurrentDirectory(new DirectoryInfo(d));
                }
            }
            
        }
    }

    private bool showDirTree = false;
    //experimental
    private void DirectoryTreeBrowser()
    {

        string[] splitPath = currentDir.FullName.Split(new char[] { Path.DirectorySeparatorChar }, System.StringSplitOptions.RemoveEmptyEntries);

        if (Event.current.type == EventType.Repaint)
        {
            // Only Repaint events give a real layout rect, so the rect of the toggle above is
            // cached then and reused during Layout and input events.
            treeboxrect = GUILayoutUtility.GetLastRect();
        }
        // The box is sized for one row per path segment plus two rows, and drawn behind the
        // buttons without taking part in layout.
        GUI.Box(new Rect(treeboxrect.xMin, treeboxrect.yMax, treeboxrect.width, (splitPath.Length + 2) * dirStyle.CalcHeight(new GUIContent("Tg", dirTexture), 200)), "");

        if (GUILayout.Button(System.Environment.MachineName, dirStyle))
        {
            // Setting the directory to null makes the next run show the drive list.
            currentDir = null;
            showDirTree = false;
        }

        for (int i = 0; i < splitPath.Length; i++)
        {
            if (splitPath[i]== "") { continue; }
            GUILayout.BeginHorizontal();
            GUILayout.Space((i + 1) * 10f);
            if (GUILayout.Button(new GUIContent(splitPath[i], dirTexture), dirStyle))
            {
                // Row i is the ancestor one level up for each row below it.
                DirectoryInfo up = currentDir;
                for (int k = i + 1; k < splitPath.Length; k++) up = up.Parent;
                setCurrentDirectory(up);
                showDirTree = false;
            }
            GUILayout.EndHorizontal();
        }
    }

    /// <summary>Create the directory browser component.</summary>
    /// <returns>
    /// False if the root directory was reached and no further parent
    /// navigation is possible.
    /// </returns>
    private bool DirectoryBrowser()
    {
        
        GUILayout.BeginVertical();

        #region ".." navigation
        if (GUILayout.Button(new GUIContent("..", dirUpTexture), dirStyle))
        {
            if (relativePathsOnly)
            {
                // In relative mode the climb stops at the root and neither pushes history nor
                // resets the scroll position.
                if (currentDir.Parent!=null)
                    currentDir = currentDir.Parent;
            }
            else
            {
                if (currentDir.Parent != null)
                    setCurrentDirectory(currentDir.Parent);
                else
                {
                    // At the root the directory becomes null, which shows the drive list.
                    currentDir = null;
                    GUILayout.EndVertical();
                    return false;
                }
            }
            // setCurrentDirectory has already raised the event in absolute mode.
            if (relativePathsOnly) _invoke(currentDir.FullName);
        }
        #endregion

        GUILayout.Space(5f);

        string label;
        try
        {
            foreach (DirectoryInfo d in currentDir.GetDirectories())
            {
                if (d.Exists)
                {
                    label = d.Name;
                    if (GUILayout.Button(new GUIContent(label, dirTexture), dirStyle)
                        && !Utils.InputHelper.isDblClick()) //prevents unwanted file loading after directory change
                    {
                        setCurrentDirectory(d);
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // Directories that cannot be listed show the exception text instead of entries, and no
            // files are listed below.
            GUILayout.Label(e.Message);
            GUILayout.EndVertical();
            return false;
        }
        GUILayout.Space(5f);

        GUILayout.EndVertical();

        if (currentDir != null) FileBrowser(currentDir);

        return true;
    }

    /// <summary>Create the file browser component.</summary>
    /// <param name="location">File path containing files to browse.</param>
    private void FileBrowser(DirectoryInfo location)
    {
        GUILayout.BeginVertical();
        string label;

        //because filepattern doesnt work with capital letters we need to do it manually
        FileInfo[] files;
        try
        {
            files = location.GetFiles("*.*");
        }
        catch (System.Exception e)
        {
            // As in DirectoryBrowser: a folder that cannot be listed shows the exception text.
            GUILayout.Label(e.Message);
            GUILayout.EndVertical();
            return;
        }
        foreach (FileInfo f in files)
        {
            // The pattern is one extension or a comma list of them, such as ".png,.jpg"; only
            // files whose extension is one of them are listed.
            if (System.Array.IndexOf(filePattern.ToLower().Split(','), f.Extension.ToLower()) >= 0)
            {
                label = Path.GetFileNameWithoutExtension(f.Name);
                // Files are still listed in directory-only mode, but clicking them raises no
                // selection.
                if (GUILayout.Button(label, fileStyle) && !mode.Equals(FileSystemBrowser.modes.DIRECTORIES_ONLY))
                {
                    _invoke(f.FullName);
                }
            }
        }
        GUILayout.EndVertical();
    }

    public event System.EventHandler<Utils.MsgArgs1> SelectionChanged;

    /// <summary>Triggers an event whenever a selection has been made.</summary>
    /// <param name="_path">Path of the file or directory that was selected.</param>
    private void _invoke(string _path) {
        if (SelectionChanged != null)
        {
            SelectionChanged.Invoke(this, new Utils.MsgArgs1(_path));
        }
    }

    
    #region setCurrentDir
    internal void setCurrentDirectory(string s)    
    {
        // Strings shorter than three characters, such as "C:", get a separator so they name the
        // drive root and not the working directory on that drive.
        if (s.Length < 3)
        {
            s += Path.DirectorySeparatorChar;
        }
        setCurrentDirectory(new DirectoryInfo(s));
    }

    private void setCurrentDirectory(DirectoryInfo p)
    {
        if (p == null) { return; }
        scrollPosition = Vector2.zero;  //reset ScrollViewposition
        // A missing directory or a macOS .app bundle is replaced by its parent, so the bundle
        // itself is never entered. The event below still reports the requested path.
        currentDir = p.Exists && !isMacAppFolder(p) ? p : p.Parent ;
        // Paths are compared by full name so that selecting the shown directory again does not
        // push a duplicate.
        if (currHistStack.Count == 0 || currHistStack.Peek().FullName != currentDir.FullName)
        {
            currHistStack.Push(currentDir);  //first directory will be clicked on init. It will have no bearing since there is nothing to go back to yet
        }
        _invoke(p.FullName);
    }

    /// <summary>
    /// MACs .app folders are hidden inside, .app is mostly display as files type directly behind name
    /// </summary>
    private bool isMacAppFolder(DirectoryInfo info)
    {
        // A folder counts as a bundle when it holds Contents/MacOS.
        return info.GetDirectories("Contents").Length > 0 && info.GetDirectories("Contents")[0].GetDirectories("MacOS").Length > 0;
    }
    #endregion

    public void History()
    {
        if (currHistStack.Count == 1) { return; }

        //remove doubles
        DirectoryInfo c = currHistStack.Pop();
        // Compared by full name, as setCurrentDirectory does, since the shown directory may be
        // another DirectoryInfo object of the same path.
        if (c.FullName == this.currentDir.FullName)
        {
            currentDir = currHistStack.Pop(); //go back twice since we probably jumped back from an empty directory
        }
        else
        {
            currentDir = c;
        }

        // Pushes the target again unless it is already on top, so going back leaves the target as
        // the new top.
        setCurrentDirectory(currentDir);
    }

    public void setEnv(int type)
    {
        if (mode == FileSystemBrowser.modes.DIRECTORIES_ONLY)
        {
            fileStyle.normal.textColor = new Color(1, 1, 1, .4f);
            // Directory-only mode keeps its own history, so switching modes does not mix the two
            // back lists. The type argument is not used.
            currHistStack = textHist;
        }
        else
        {
            fileStyle.normal.textColor = new Color(1, 1, 1, 1);
            currHistStack = dirHist;
        }
    }

}
