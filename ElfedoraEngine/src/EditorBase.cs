/*
 * Editor level that turns requests to open, create or save a project into dialogues driven once
 * per frame in the UI render pass. OpenProject, NewProject and SaveProject only set flags, and
 * System_Do_RenderLayer moves those flags through their dialogue states until the work is done.
 * Edits are grouped per frame into an undo/redo history, and the unsaved flag that history sets
 * gates close, open and new. A settings chunk remembers the last saved or opened file, and the
 * first initialization reloads that file. Subclasses supply ClearProject, Load and Save for the
 * actual data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class EditorBase : Level
{
    //This can be overriden in other projects
    public abstract string fileExtension { get; }

    //This will help getting the name of the settings file
    private string _editorSettingsPath
    {
        get
        {
            // The file name comes from the runtime type, so each subclass gets its own settings
            // file; a subclass named MapEditor reads and writes "MapEditor_settings.elfset" under
            // Assets.artPath.
            return GetType().Name + "_settings.elfset";
        }
    }

    //These variables store the state of the current project
    private bool _newLevel = false;
    /// <summary>
    /// These flags are requests consumed by System_Do_RenderLayer. For _saveLevelWithName, null
    /// means no save is pending, "" means the file browser must pick a name, and any other value is
    /// the target path.
    /// </summary>
    private bool _openingLevel = false;
    private bool _gettingNewLevelName = false;
    private string _saveLevelWithName = null;
    private bool _overwriteDialogue = false;
    private bool _loseChanges = false;

    public DataChunk projectData;

    /// <summary>
    /// Holds the folder picked through the browser's "New File..." entry, and becomes the prefix of
    /// the name typed in the text box.
    /// </summary>
    public string _savePath = "";
    protected string _currentSaveName = "";

    //editor_settings
    protected EditorProperties _editorSettings = new EditorProperties();


    #region Main Stuff
    protected override void System_Do_Initialize()
    {
        // The value is read before the base call so that both checks below use the state from
        // before this initialization, even if the base call changes it.
        bool initialized = _initialized;

        if (initialized == false)
        {
            if (File.Exists(Assets.artPath + _editorSettingsPath))
            {
                _editorSettings = File.Load<EditorProperties>(Assets.artPath + _editorSettingsPath);
            }
        }

        base.System_Do_Initialize();

        //The initialization of settings happens first, and then the function of the project overriden
        //this is done so that the user can load the data on the correct base
        if (initialized == false)
        {
            // Any exception while loading the remembered file is caught and dropped, so a missing
            // or unreadable last file only means the editor starts without it.
            if (_editorSettings.previouslyOpenedFile != "" && File.Exists(_editorSettings.previouslyOpenedFile))
            {
                try
                {
                    System_Load(_editorSettings.previouslyOpenedFile);
                    // Stripping the art path prefix leaves the name relative to the assets folder,
                    // matching the names the save dialogues store.
                    _currentSaveName = _editorSettings.previouslyOpenedFile.Replace(Assets.artPath, "");
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Like NewProject and SaveProject, this only raises a flag; the dialogue appears on the next
    /// UI layer render.
    /// </summary>
    public void OpenProject()
    {
        _openingLevel = true;
    }

    public void NewProject()
    {
        _newLevel = true;
    }

    /// <summary>
    /// Passing "" opens the save browser. Passing a name saves straight to that path on the next UI
    /// render, with no overwrite prompt and without changing _currentSaveName.
    /// </summary>
    public void SaveProject(string pName)
    {
        _saveLevelWithName = pName;
    }
    #endregion


    #region IO
    /// <summary>
    /// Clearing previouslyOpenedFile means the next launch starts blank once the settings are
    /// written on close or on save.
    /// </summary>
    protected void System_ClearProject()
    {
        _newLevel = false;
        _currentSaveName = "";
        _loseChanges = false;
        _actionsSinceSave = false;

        _editorSettings.previouslyOpenedFile = "";

        ClearProject();
    }

    private void System_Load(DataChunk pData)
    {
        Load(pData);
        _actionsSinceSave = false;

    }

    private void System_Load(string pData)
    {
        Load(pData);
        _actionsSinceSave = false;
    }

    /// <summary>
    /// The subclass builds the data first. With a null name the data is only returned, and nothing
    /// is written. Otherwise the data is written under Assets.path and, if the art folder exists,
    /// again under Assets.artPath; "level1.ext" goes to Content/level1.ext and assets/level1.ext.
    /// Backups change neither the remembered file nor the unsaved flag.
    /// </summary>
    private DataChunk System_Save(string pSaveName, bool pBackup = false)
    {
        DataChunk mData = Save(pSaveName, pBackup);

        if (pSaveName != null)
        {
            File.Save(mData, Assets.path + pSaveName);

            if (File.DirectoryExists(Assets.artPath))
            {
                File.Save(mData, Assets.artPath + pSaveName);

                if (pBackup == false)
                {
                    if (_editorSettings != null)
                    {
                        _editorSettings.previouslyOpenedFile = Assets.artPath + pSaveName;
                        File.Save(_editorSettings, Assets.artPath + _editorSettingsPath);
                    }
                }
            }

            if (pBackup == false)
            {
                _actionsSinceSave = false;
            }
        }

        return mData;
    }
    #endregion

    public abstract void ClearProject();
    public abstract void Load(DataChunk pData);
    public abstract void Load(string pPath);
    public abstract DataChunk Save(string pSaveName, bool pBackup = false);

    #region Close Confirm
    private bool _attemptingClose = false;
    private bool _acceptedClose = false;

    /// <summary>
    /// While changes are unsaved and the user has not yet accepted, this returns false and sets
    /// _attemptingClose, so the UI render shows the confirmation. Choosing OK there sets
    /// _acceptedClose, and the next call gets through and writes the settings.
    /// </summary>
    public override bool CloseGame()
    {
        if (_acceptedClose == false)
        {
            if (_actionsSinceSave == true)
            {
                _attemptingClose = true;
                return false;
            }
        }

        //Save it settings
        File.Save(_editorSettings, Assets.artPath + _editorSettingsPath);

        return true;
    }
    #endregion


    #region Updates
    /// <summary>
    /// Each entry is the group of actions recorded during one frame, and _actionListIndex points at
    /// the last applied group. Entry 0 stays empty, because new groups are always appended after
    /// it, so undo bottoms out on a no-op.
    /// </summary>
    private List<List<IEditorAction>> _actions = new List<List<IEditorAction>> { new List<IEditorAction>() };


    /// <summary>
    /// Makes sure only one group is created per frame; the flag is reset at the end of each update.
    /// </summary>
    private bool _createdActionListThisFrame = false;
    /// <summary>
    /// While history is being replayed, recordings go to a throwaway list, so actions triggered by
    /// Run or Undo don't enter the history.
    /// </summary>
    private bool _performingUndo = false;
    private int _actionListIndex = 0;
    private bool _actionsSinceSave = false;

    /// <summary>
    /// Returns a boolean that shows whether the is unsaved information or not
    /// </summary>
    public bool unsaved
    {
        get
        {
            return _actionsSinceSave;
        }
    }

    /// <summary>
    /// Returns the current list of actions
    /// </summary>
    public List<IEditorAction> currentActionList
    {
        get
        {
            if (_performingUndo)
            {
                return new List<IEditorAction>();
            }

            // The first access in a frame drops every group after the current index and appends a
            // new one. With groups 0 to 3 and index 1 after two undos, GetRange keeps 0 and 1, the
            // new group becomes 2 and the old 2 and 3 are lost. Any access marks the project
            // unsaved, even if nothing is then added.
            if (_createdActionListThisFrame == false)
            {
                _actions = _actions.GetRange(0, _actionListIndex + 1);
                _actions.Add(new List<IEditorAction>());
                _actionListIndex = _actions.Count - 1;
                _createdActionListThisFrame = true;
                _actionsSinceSave = true;
            }

            return _actions[_actionListIndex];
        }
    }

    /// <summary>
    /// The editor cursor
    /// </summary>
    public static EditorCursor cursor = EditorCursor.Normal;


    /// <summary>
    /// The offsets shift the sprite so its hotspot lands on the mouse position. Any cursor value
    /// set during a frame needs an entry here, or the dictionary lookup when drawing throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<EditorCursor, Vec2> cursorOffsets = new Dictionary<EditorCursor, Vec2>
    {
        {EditorCursor.Normal, Vec2.Zero },
        {EditorCursor.Hand, new Vec2(-3, -3) },
        {EditorCursor.HandGrab, new Vec2(-3, -3) },
        {EditorCursor.EyeDropper, new Vec2(0, -10) },
        {EditorCursor.HorizontalResize, new Vec2(-5, -5) },
        {EditorCursor.VerticalResize, new Vec2(-5, -5) },
        {EditorCursor.EditText, new Vec2(-1, -3) },
    };
    #endregion


    public override void System_Do_Update()
    {
        // The cursor resets every frame, so UI code has to set it again each frame for it to show
        // during the render pass.
        cursor = EditorCursor.Normal;

        if (Draw.uiLocked == false) //Ui is locked for child windows
        {
            if (Keyboard.Down(Keys.ControlLeftKey) || Keyboard.Down(Keys.ControlRightKey))
            {
                // Ctrl+Shift+Z or Ctrl+Y means redo. This test comes before plain Ctrl+Z because
                // Ctrl+Shift+Z also has Z pressed.
                if (((Keyboard.Down(Keys.ShiftLeft) || Keyboard.Down(Keys.ShiftRight)) && Keyboard.Pressed(Keys.Z)) ||
                    Keyboard.Pressed(Keys.Y))
                {
                    _performingUndo = true;
                    // Redo steps forward and runs that group if it exists, then clamps the index.
                    // With Count 3 and index 2, the index becomes 3, nothing runs, and it is
                    // clamped back to 2.
                    _actionListIndex++;
                    if (_actionListIndex < _actions.Count)
                    {
                        _actionsSinceSave = true;
                        foreach (IEditorAction mAction in _actions[_actionListIndex])
                        {
                            mAction.Run();
                        }
                    }
                    if (_actionListIndex > _actions.Count - 1)
                    {
                        _actionListIndex = _actions.Count - 1;
                    }
                    _performingUndo = false;
                }
                else if (Keyboard.Pressed(Keys.Z))
                {
                    _performingUndo = true;
                    // Undo reverts the group at the index, in the order its actions were recorded,
                    // then steps back and stays at 0 or above. At index 0 the empty base group is
                    // undone and the unsaved flag is left alone.
                    if (_actionListIndex > 0)
                        _actionsSinceSave = true;
                    foreach (IEditorAction mAction in _actions[_actionListIndex])
                    {
                        mAction.Undo();
                    }
                    _actionListIndex--;
                    if (_actionListIndex < 0)
                    {
                        _actionListIndex = 0;
                    }
                    _performingUndo = false;
                }
            }
        }

        // The reset lets the first currentActionList access next frame start a fresh group.
        _createdActionListThisFrame = false;

        base.System_Do_Update();
    }

    public override void System_Do_RenderLayer(Layer pLayer)
    {
        if (pLayer == Layer.UI)
        {
            // The dialogue is drawn on every UI frame. A result of 0 is the first button and 1 the
            // second; any other result changes nothing, so the dialogue shows again next frame.
            if (_attemptingClose)
            {
                int mResult = Draw.UIConfirmationDialogue("Unsaved Changes!", "There are unsaved changes, are you sure you want to close BELTENEX?", "OK!", "CANCEL!");
                if (mResult == 0)
                {
                    _acceptedClose = true;
                    Platform_Engine.closing = true;
                }
                else if (mResult == 1)
                {
                    _attemptingClose = false;
                }
            }

            Vec2 mWindowSize = new Vec2(180, 160);

            if (_saveLevelWithName != null)
            {
                if (_saveLevelWithName == "")
                {
                    // A null result from the text box keeps waiting. An empty result closes the
                    // text box without saving, and the browser stays up because _saveLevelWithName
                    // is still "". The file browser below is drawn in this same frame as well.
                    if (_gettingNewLevelName)
                    {
                        string mNewFileName = Draw.UITextboxDialogue("Save Level", "Enter a name for your level!", "My Great Level");
                        if (mNewFileName != null)
                        {
                            _gettingNewLevelName = false;
                            if (mNewFileName != "")
                            {
                                // The folder, typed name and extension are joined; with _savePath
                                // "levels/" and name "Cave" the result is "levels/Cave.ext".
                                mNewFileName = _savePath + mNewFileName + "." + this.fileExtension;

                                System_Save(mNewFileName);
                                _currentSaveName = mNewFileName;

                                _saveLevelWithName = null;
                            }
                        }
                    }

                    string mFileName = Draw.UIFileBrowser("Save Level", Assets.artPath, "*." + this.fileExtension, true, new Vec2((pLayer.width / 2f) - (mWindowSize.x / 2f), (pLayer.height / 2f) - (mWindowSize.y / 2f)), mWindowSize, 100);

                    if (mFileName != null)
                    {
                        // The browser returns "@CANCEL" when cancelled. A result ending in "New
                        // File..." asks for a new name in that folder, and stripping the suffix
                        // leaves the folder path. Any other result is an existing file and goes to
                        // the overwrite prompt.
                        if (mFileName == "@CANCEL")
                        {
                            _saveLevelWithName = null;
                            _overwriteDialogue = false;
                        }
                        else if (mFileName.EndsWith("New File..."))
                        {
                            _savePath = mFileName.Replace("New File...", "");
                            _gettingNewLevelName = true;
                        }
                        else
                        {
                            _saveLevelWithName = mFileName;
                            _overwriteDialogue = true;
                        }
                    }
                }
                else if (_overwriteDialogue == true)
                {
                    // OK saves and records the name. Cancel sets the name back to "" so the
                    // browser reappears next frame.
                    int mDialogueResult = Draw.UIConfirmationDialogue("Overwrite", "Are you sure you want to overwrite " + _saveLevelWithName + "?", "OK!", "CANCEL!");
                    if (mDialogueResult == 0)
                    {
                        string mPath = _saveLevelWithName;
                        System_Save(mPath);
                        _currentSaveName = _saveLevelWithName;
                        _saveLevelWithName = null;
                        _overwriteDialogue = false;
                    }
                    else if (mDialogueResult == 1)
                    {
                        _overwriteDialogue = false;
                        _saveLevelWithName = "";
                    }
                }
                else
                {
                    // A name given directly to SaveProject ends up here and is saved at once.
                    System_Save(_saveLevelWithName);
                    _saveLevelWithName = null;
                }
            }
            else if (_openingLevel || _newLevel)
            {
                // With unsaved changes the user must confirm first. OK sets _loseChanges so the
                // next frame goes to the else branch below, and Cancel drops the request.
                if (_actionsSinceSave == true && _loseChanges == false)
                {
                    int mDialogueResult = -1;
                    if (_openingLevel)
                    {
                        mDialogueResult = Draw.UIConfirmationDialogue("Open Level", "You have unsaved level changes! Are you sure you want to open a new level?", "OK!", "CANCEL!");
                    }
                    else if (_newLevel)
                    {
                        mDialogueResult = Draw.UIConfirmationDialogue("New Level", "You have unsaved level changes! Are you sure you want to start a new level?", "OK!", "CANCEL!");

                    }

                    if (mDialogueResult == 0)
                    {
                        _loseChanges = true;
                    }
                    else if (mDialogueResult == 1)
                    {
                        _loseChanges = false;
                        _openingLevel = false;
                        _newLevel = false;
                    }
                }
                else
                {
                    if (_openingLevel)
                    {
                        string mFileName = Draw.UIFileBrowser("Open Level", Assets.artPath, "*." + this.fileExtension, false, new Vec2((pLayer.width / 2f) - (mWindowSize.x / 2f), (pLayer.height / 2f) - (mWindowSize.y / 2f)), mWindowSize, 100);

                        if (mFileName == "@CANCEL")
                        {
                            _openingLevel = false;
                            _loseChanges = false;
                        }
                        else if (mFileName != null)
                        {
                            _currentSaveName = mFileName;
                            // The chosen name is loaded from under Assets.path and remembered with
                            // that same prefix, while saving remembers the file under
                            // Assets.artPath.
                            System_Load(Assets.path + mFileName);
                            _openingLevel = false;
                            _loseChanges = false;
                            _editorSettings.previouslyOpenedFile = Assets.path + mFileName;
                        }
                    }
                    else if (_newLevel)
                    {
                        // System_ClearProject resets _newLevel itself, so the request ends here.
                        System_ClearProject();
                    }
                }
            }
        }
        
        base.System_Do_RenderLayer(pLayer);

        //Cursors
        if (pLayer == Layer.UI)
        {
            // Drawn after base rendering so the cursor sits over that layer's UI. The sprite frame
            // is the cursor's enum value, and the text cursor is drawn at half scale.
            Draw.Sprite((Sprite)("engine/editor/cursor:(10, 10), f(" + (int)cursor + ")" + (cursor == EditorCursor.EditText ? ",s(0.5)" : "")), Mouse.position + cursorOffsets[cursor], 1000);
        }
    }

}
