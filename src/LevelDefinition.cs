/*
 * Describes a level read with XmlSerializer from a root "level" element: scalar settings as
 * attributes, a GameLogic element holding lists of placed entities, and named child elements
 * holding grids encoded as text. Deserialization fills only the raw fields. LevelDefinition.Parse
 * must run afterwards so each LogicLayer turns rows of '0'/'1' characters into one bitmask int per
 * row, and each RenderLayer turns comma-separated rows into int arrays. Entity subclasses keep
 * most XML attributes as strings and convert them on first read, caching the result in protected
 * fields. Grid indices come from the x and y attributes divided by each entity type's size, which
 * is looked up through OgmoLoader's project definitions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;


/// <summary>
/// Grid of on/off cells stored as one int per row, where the leftmost text character is the highest
/// bit in use.
/// </summary>
public class LogicLayer {
    public LogicLayer() {
        // -1 marks the layer as unparsed; Line, Get and GetPos all test for it before reading.
        this.BitstringWidth = -1;
        this.BitstringHeight = -1;
    }
    /// <summary>
    /// Set only by Init and used in log messages.
    /// </summary>
    [XmlIgnore] public string Name { get; private set; }
    [XmlIgnore] public int BitstringWidth { get; private set; }
    [XmlIgnore] public int BitstringHeight { get; private set; }
    [XmlAttribute("exportMode")]
    public string ExportMode;
    /// <summary>
    /// Raw inner text of the element, filled by the serializer; Init parses it and ToString echoes
    /// it unchanged.
    /// </summary>
    [XmlText]
    public string data;
    /// <summary>
    /// One entry per text row, indexed by y; null until Init runs on non-null data.
    /// </summary>
    protected int[] parsedData;

    /// <summary>
    /// Returns the bitmask of row y, or -1 before Init. A y outside 0..BitstringHeight-1 makes the
    /// array access throw, which is logged as a warning and read as 0, so rows past the edge behave
    /// as all-off.
    /// </summary>
    public int Line(int y) {
        if (BitstringWidth < 0 || BitstringHeight < 0 || this.parsedData == null) {
            Debug.LogError("LogicLayer " + this.Name + " is not initialized!");
            return -1;
        }
        try {
            return this.parsedData[y];
        }
        catch (System.Exception e) { 
			Debug.LogWarning("Potential malformed LogicLayer!  Error: " + e.ToString());
            return 0;
        }
    }

    /// <summary>
    /// Reports whether cell (x, y) is on. For the row "0110" the parsed value is 6 and
    /// BitstringWidth is 4; x=1 shifts by 4-1-1=2, giving 6&gt;&gt;2=1, so true, while x=0 shifts
    /// by 3, giving 0, so false.
    /// </summary>
    public bool Get(int x, int y) {
        if (BitstringWidth < 0 || BitstringHeight < 0 || this.parsedData == null) {
            Debug.LogError("LogicLayer " + this.Name + " is not initialized!");
            return false;
        }
        try {
			int lineVal = this.Line(y);
			return (((lineVal >> (BitstringWidth - x - 1)) & 1) != 0);
        }
		catch (System.Exception e) { 
			Debug.LogWarning("Potential malformed LogicLayer!  Error: " + e.ToString());
			return false;
		}
    }
    /// <summary>
    /// Converts a grid cell to a position with y flipped so the first text row lands at the top:
    /// with height 5, y=0 maps to 4 and y=4 maps to 0. Before Init it returns (-1,-1,-1), and x is
    /// passed through without a width check.
    /// </summary>
    public Vector3 GetPos(int x, int y) {
        if (BitstringWidth < 0 || BitstringHeight < 0) {
            Debug.LogError("LogicLayer " + this.Name + " has wonky dimensions: (" + this.BitstringWidth + "," + this.BitstringHeight + ")!");
            return -Vector3.one;
        }
        return new Vector3(x, this.BitstringHeight - y - 1);
    }
    /// <summary>
    /// Must run after deserialization and before any lookup. The name is set only when data exists,
    /// so an absent element leaves the layer unnamed and at -1 dimensions.
    /// </summary>
    public void Init(string name) {
        if (this.data == null) {
            return ;
        }
        this.Name = name;

        // Every piece produced by the split counts as a row; a trailing newline adds none.
        string[] lines = this.data.Trim().Split('\n');
        this.parsedData = new int[lines.Length];
        this.BitstringHeight = lines.Length;
        for (int i = 0; i < lines.Length; ++i) {
            string line = lines[i];
            // Each character shifts the row left by one bit, and any character other than '1'
            // leaves a 0, so "0110" builds 0, 1, 3, 6. An int holds 32 bits, so in rows longer
            // than 32 characters the leftmost cells shift out.
            int val = 0;
            foreach (char c in line.ToCharArray()) {
                val = val << 1;
                if (c == '1') {
                    val = val | 1;
                }
            }
            this.parsedData[i] = val;
            // Overwritten for every row, so the last row's length is the one kept; a shorter
            // earlier row reads as if padded on the left with off cells.
            this.BitstringWidth = line.ToCharArray().Length;
        }
    }

    /// <summary>
    /// Text form of the raw data and export mode, not of the parsed bits.
    /// </summary>
    public override string ToString() {
        string ret = "<ExportMode=\"" + this.ExportMode + "\">\n" + this.data;
        return ret;
    }
}

/// <summary>
/// Grid of integer tile values read from comma-separated rows and stored as a jagged array indexed
/// [y][x].
/// </summary>
public class RenderLayer {
    public RenderLayer() {
    }
    [XmlIgnore] public string Name { get; private set; }
    /// <summary>
    /// Width and Height mirror rowLength and colLength, so both report -1 until Init has parsed
    /// non-null data.
    /// </summary>
    public int Width { get { return this.rowLength; } }
    public int Height { get { return this.colLength; } }
    [XmlAttribute("tileset")]
    public string Tileset;
    [XmlAttribute("exportMode")]
    public string ExportMode;
    [XmlText]
    public string data;
    protected int[][] parsedData;
    /// <summary>
    /// Column count, taken from the last parsed row; -1 until Init.
    /// </summary>
    protected int rowLength = -1;
    protected int colLength = -1;
    /// <summary>
    /// Returns the value at (x, y), or -1 both before Init and when either index falls outside its
    /// row or the grid, so that -1 cannot be told apart from a stored -1.
    /// </summary>
    public int Get(int x, int y) {
        if (this.Width < 0 || this.Height < 0 || this.parsedData == null) {
            Debug.LogError("RenderLayer " + this.Name + " is not initialized!");
            return -1;
        }
        try {
			return this.parsedData[y][x];
        }
		catch (System.Exception e) {
			Debug.LogWarning("Potential malformed RenderLayer!  Error: " + e.ToString());
            return -1;
        }
    }
    /// <summary>
    /// Same y flip as LogicLayer.GetPos: with height 3, y=0 maps to 2.
    /// </summary>
    public Vector3 GetPos(int x, int y) {
        if (this.Width < 0 || this.Height < 0) {
            Debug.LogError("RenderLayer " + this.Name + " has wonky dimensions: (" + this.Width + "," + this.Height + ")!");
            return -Vector3.one;
        }
        return new Vector3(x, this.Height - y - 1);
    }
    /// <summary>
    /// Parses data into rows and is called from LevelDefinition.Parse; null data leaves the layer
    /// nameless at -1 dimensions.
    /// </summary>
    public void Init(string name) {
        if (this.data == null) {
            return ;
        }
        this.Name = name;
        // Trim drops outer whitespace, so a trailing newline adds no empty row.
        string[] rows = this.data.Trim().Split('\n');
        this.colLength = rows.Length;
        this.parsedData = new int[this.colLength][];
        for (int j = 0; j < rows.Length; ++j) {
            // Rows are split on commas alone, and int.Parse accepts surrounding whitespace by
            // default. An empty piece, such as one left by a trailing comma, makes int.Parse throw
            // a FormatException that Init does not catch.
            string[] vals = rows[j].Split(',');
            int[] row = new int[vals.Length];
            // Set per row, so the last row's length becomes Width even if the rows differ.
            this.rowLength = vals.Length;
            for (int i = 0; i < this.rowLength; ++i) {
                row[i] = int.Parse(vals[i]);
            }
            this.parsedData[j] = row;
        }
    }

    /// <summary>
    /// Rebuilds text from parsedData with a comma after every value, so it needs Init to have run;
    /// a null parsedData makes the foreach throw.
    /// </summary>
    public override string ToString() {
        string ret = "\t<Tileset=\"" + this.Tileset + "\"ExportMode=\"" + this.ExportMode + "\">\n";
        foreach (int[] row in this.parsedData) {
            ret += "\t";
            foreach (int val in row) {
                ret += val + ",";
            }
            ret += "\n";
        }
        return ret;
    }
}

/// <summary>
/// Base for every placed object read from GameLogic. id, x and y come from attributes, and each
/// subclass supplies its own cell size so that xIdx and yIdx can turn the position into grid
/// indices.
/// </summary>
public abstract class Entity {
    [XmlAttribute("id")]
    public int id;
    [XmlAttribute("x")]
    public int x;
    [XmlAttribute("y")]
    public int y;

    /// <summary>
    /// Grid column, computed once as round(x / entity width) and cached in _xIdx; for example, x=96
    /// with width 32 gives 3. A result below zero fails the cache check, so it is recomputed on
    /// each read.
    /// </summary>
    public int xIdx {
        get {
            if (this._xIdx < 0) {
                this._xIdx = Mathf.RoundToInt(this.x / this.GetEntityWidth());
            }
            return this._xIdx;
        }
    }
    /// <summary>
    /// Grid row, worked out the same way from y and the entity height: y=48 with height 16 gives 3.
    /// </summary>
    public int yIdx {
        get {
            if (this._yIdx < 0) {
                this._yIdx = Mathf.RoundToInt(this.y / this.GetEntityHeight());
            }
            return this._yIdx;
        }
    }

    /// <summary>
    /// Each subclass implements these as a lookup of its definition's size, returning 0 after
    /// logging when the definition is missing.
    /// </summary>
    protected abstract float GetEntityWidth();
    protected abstract float GetEntityHeight();

    /// <summary>
    /// -1 means the index is not yet computed.
    /// </summary>
    protected int _xIdx = -1;
    protected int _yIdx = -1;

    protected Entity() {
        // Empty constructor.
    }

    public override string ToString() {
        return string.Format("[Entity - {0} - ({1},{2})]",
            this.id, this.x, this.y);
    }

    /// <summary>
    /// Three-state cache for bool attributes that are parsed lazily: UNDEFINED until the first
    /// read, then False or True.
    /// </summary>
    protected enum XmlBoolState {
        UNDEFINED  = -1,
        False      = 0,
        True       = 1
    };
}

/// <summary>
/// Spawn point sized by the "Spawn" definition, with a script name that is "default" when the
/// attribute is absent.
/// </summary>
public class SpawnpointEntity : Entity {
    public SpawnpointEntity() : base() {
        // Empty constructor.
    }

    /// <summary>
    /// Looks up the definition through OgmoLoader on each call, but the index getters cache the
    /// result, so a size change after xIdx is first read does not move the entity.
    /// </summary>
    protected override float GetEntityWidth() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Spawn");
        if (def != null) {
            return def.Size.Width;
        }
        Debug.LogError("[SpawnpointEntity::GetEntityWidth] Unable to find width!");
        return 0f;
    }
    protected override float GetEntityHeight() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Spawn");
        if (def != null) {
            return def.Size.Height;
        }
        Debug.LogError("[SpawnpointEntity::GetEntityHeight] Unable to find height!");
        return 0f;
    }

    [XmlAttribute("SpawnScript")]
    public string SpawnScript = "default";

    public override string ToString() {
        return string.Format(
            "\t[SpawnpointEntity - Script: {1}] - {0}",
            base.ToString(), this.SpawnScript);
    }
}

/// <summary>
/// Gate storage sized by the "GateStorage" definition, with IsOpen and Interactable kept as strings
/// that default to "True".
/// </summary>
public class GateStorageEntity : Entity {
    public GateStorageEntity() : base() {
        // Empty constructor.
    }

    /// <summary>
    /// Parsed once from InteractableString. Only a case-insensitive "True" gives true, so "yes" or
    /// "1" reads as false, and later edits to the string are not seen after the first read.
    /// </summary>
    public bool Interactable {
        get {
            if (this._interactableEnabled == XmlBoolState.UNDEFINED) {
                this._interactableEnabled = this.InteractableString.Equals(
                    "True", StringComparison.OrdinalIgnoreCase) ?
                    XmlBoolState.True : XmlBoolState.False;
            }
            return this._interactableEnabled == XmlBoolState.True;
        }
    }
    protected override float GetEntityWidth() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("GateStorage");
        if (def != null) {
            return def.Size.Width;
        }
        Debug.LogError("[GateStorageEntity::GetEntityWidth] Unable to find width!");
        return 0f;
    }
    protected override float GetEntityHeight() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("GateStorage");
        if (def != null) {
            return def.Size.Height;
        }
        Debug.LogError("[GateStorageEntity::GetEntityHeight] Unable to find height!");
        return 0f;
    }

    public bool IsOpen {
        get {
            if (this._isOpen == XmlBoolState.UNDEFINED) {
                this._isOpen = this.IsOpenString.Equals(
                    "True", StringComparison.OrdinalIgnoreCase) ?
                    XmlBoolState.True : XmlBoolState.False;
            }
            return this._isOpen == XmlBoolState.True;
        }
    }
    [XmlAttribute("IsOpen")]
    public string IsOpenString = "True";
    [XmlAttribute("Interactable")]
    public string InteractableString = "True";

    protected XmlBoolState _interactableEnabled = XmlBoolState.UNDEFINED;
    protected XmlBoolState _isOpen = XmlBoolState.UNDEFINED;

    /// <summary>
    /// Reading IsOpen and Interactable here fills their caches as a side effect.
    /// </summary>
    public override string ToString() {
        return string.Format(
            "\t[GateStorageEntity - IsOpen: \"{1}\" == {2} - Interactable: \"{3}\" == {4}] - {0}",
            base.ToString(),
            this.IsOpenString, this.IsOpen,
            this.InteractableString, this.Interactable.ToString());
    }
}

/// <summary>
/// Stock storage sized by the "StockStorage" definition. It holds a capacity (default 10), a widget
/// name, and an Interactable flag parsed like the one on GateStorageEntity.
/// </summary>
public class StockStorageEntity : Entity {
    public StockStorageEntity() : base() {
        // Empty constructor.
    }

    public bool Interactable {
        get {
            if (this._interactableEnabled == XmlBoolState.UNDEFINED) {
                this._interactableEnabled = this.InteractableString.Equals(
                    "True", StringComparison.OrdinalIgnoreCase) ?
                    XmlBoolState.True : XmlBoolState.False;
            }
            return this._interactableEnabled == XmlBoolState.True;
        }
    }
    protected override float GetEntityWidth() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("StockStorage");
        if (def != null) {
            return def.Size.Width;
        }
        Debug.LogError("[StockStorageEntity::GetEntityWidth] Unable to find width!");
        return 0f;
    }
    protected override float GetEntityHeight() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("StockStorage");
        if (def != null) {
            return def.Size.Height;
        }
        Debug.LogError("[StockStorageEntity::GetEntityHeight] Unable to find height!");
        return 0f;
    }
    [XmlAttribute("Capacity")]
    public int Capacity = 10;
    [XmlAttribute("Widget")]
    public string Widget = string.Empty;
    [XmlAttribute("Interactable")]
    public string InteractableString = "True";

    protected XmlBoolState _interactableEnabled = XmlBoolState.UNDEFINED;

    public override string ToString() {
        return string.Format(
            "\t[StockStorageEntity - Capacity: {1}] - {0}",
            base.ToString(), this.Capacity);
    }
}

/// <summary>
/// Processor sized by the "Processor" definition; its parent choice and three flags are kept as raw
/// strings and each is converted on first read.
/// </summary>
public class ProcessorEntity : Entity {
    public ProcessorEntity() : base() {
        // Empty constructor.
    }

    protected override float GetEntityWidth() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Processor");
        if (def != null) {
            return def.Size.Width;
        }
        Debug.LogError("[ProcessorEntity::GetEntityWidth] Unable to find width!");
        return 0f;
    }
    protected override float GetEntityHeight() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Processor");
        if (def != null) {
            return def.Size.Height;
        }
        Debug.LogError("[ProcessorEntity::GetEntityHeight] Unable to find height!");
        return 0f;
    }

    /// <summary>
    /// Maps ParentedToString to the enum, ignoring case. An unknown string leaves the cache at
    /// UNDEFINED, so every later read repeats the comparisons and logs the error again.
    /// </summary>
    public ParentedToEnum ParentedTo {
        get {
            if (this._parentedTo == ParentedToEnum.UNDEFINED) {
                if (this.ParentedToString.Equals(
                    "UseAbove", StringComparison.OrdinalIgnoreCase)) {
                    this._parentedTo = ParentedToEnum.UseAbove;
                }
                else if (this.ParentedToString.Equals(
                    "UseSame", StringComparison.OrdinalIgnoreCase)) {
                    this._parentedTo = ParentedToEnum.UseSame;
                }
                else if (this.ParentedToString.Equals(
                    "UseBelow", StringComparison.OrdinalIgnoreCase)) {
                    this._parentedTo = ParentedToEnum.UseBelow;
                }
                else {
                    Debug.LogError("[LevelDefinition::Processor::Action] - Unhandled Action String: \"" +
                        this.ParentedToString + "\"!  Returning UNDEFINED.");
                }
            }
            return this._parentedTo;
        }
    }
    /// <summary>
    /// Defaults to enabled when the attribute is absent.
    /// </summary>
    public bool StartEnabled {
        get {
            if (this._startEnabled == XmlBoolState.UNDEFINED) {
                this._startEnabled = this.StartEnabledString.Equals(
                    "True", StringComparison.OrdinalIgnoreCase) ?
                    XmlBoolState.True : XmlBoolState.False;
            }
            return this._startEnabled == XmlBoolState.True;
        }
    }
    public bool Interactable {
        get {
            if (this._interactableEnabled == XmlBoolState.UNDEFINED) {
                this._interactableEnabled = this.InteractableString.Equals(
                    "True", StringComparison.OrdinalIgnoreCase) ?
                    XmlBoolState.True : XmlBoolState.False;
            }
            return this._interactableEnabled == XmlBoolState.True;
        }
    }
    /// <summary>
    /// Unlike the other flags on this class, this one defaults to "False".
    /// </summary>
    public bool OneAtATime {
        get {
            if (this._oneAtATime == XmlBoolState.UNDEFINED) {
                this._oneAtATime = this.OneAtATimeString.Equals(
                    "True", StringComparison.OrdinalIgnoreCase) ?
                    XmlBoolState.True : XmlBoolState.False;
            }
            return this._oneAtATime == XmlBoolState.True;
        }
    }
    /// <summary>
    /// UNDEFINED serves both as the not-yet-parsed marker in _parentedTo and as the result for an
    /// unknown string.
    /// </summary>
    public enum ParentedToEnum {
        UNDEFINED = -1,
        UseAbove = 0,
        UseSame = 1,
        UseBelow = 2
    }

    [XmlAttribute("Parent")]
	public string ParentedToString = "UseAbove";
    [XmlAttribute("Duration")]
	public float Duration = 1f;
    [XmlAttribute("StartEnabled")]
    public string StartEnabledString = "True";
    [XmlAttribute("Interactable")]
    public string InteractableString = "True";
    [XmlAttribute("OneAtATime")]
    public string OneAtATimeString = "False";

    protected ParentedToEnum _parentedTo = ParentedToEnum.UNDEFINED;
    protected XmlBoolState _startEnabled = XmlBoolState.UNDEFINED;
    protected XmlBoolState _interactableEnabled = XmlBoolState.UNDEFINED;
    protected XmlBoolState _oneAtATime = XmlBoolState.UNDEFINED;
}
/// <summary>
/// Terminal sized by the "Terminal" definition, with an action name and a target string.
/// </summary>
public class TerminalEntity : Entity {
    public TerminalEntity() : base() {
        // Empty constructor.
    }
    protected override float GetEntityWidth() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Terminal");
        if (def != null) {
            return def.Size.Width;
        }
        Debug.LogError("[TerminalEntity::GetEntityWidth] Unable to find width!");
        return 0f;
    }
    protected override float GetEntityHeight() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Terminal");
        if (def != null) {
            return def.Size.Height;
        }
        Debug.LogError("[TerminalEntity::GetEntityHeight] Unable to find height!");
        return 0f;
    }

    /// <summary>
    /// Matches ActionEnumStr against four names, ignoring case, so Valid and Invalid are never
    /// produced here. As with ProcessorEntity.ParentedTo, an unknown string stays UNDEFINED and is
    /// logged on every read.
    /// </summary>
    public ActionEnum Action { 
        get {
            if (this._action == ActionEnum.UNDEFINED) {
                if (this.ActionEnumStr.Equals(
                    "Trash", StringComparison.OrdinalIgnoreCase)) {
                    this._action = ActionEnum.Trash;
                }
                else if (this.ActionEnumStr.Equals(
                    "Recycle", StringComparison.OrdinalIgnoreCase)) {
                    this._action = ActionEnum.Recycle;
                }
                else if (this.ActionEnumStr.Equals(
                    "Ship", StringComparison.OrdinalIgnoreCase)) {
                    this._action = ActionEnum.Ship;
                }
                else if (this.ActionEnumStr.Equals(
                    "KillTrigger", StringComparison.OrdinalIgnoreCase)) {
                    this._action = ActionEnum.KillTrigger;
                }
                else {
                    Debug.LogError("[LevelDefinition::Terminal::Action] - Unhandled Action String: \"" +
                        this.ActionEnumStr + "\"!  Returning UNDEFINED.");
                }
            }
            return this._action;
        }
    }

    /// <summary>
    /// Trash starts at 0 after UNDEFINED = -1, which puts Valid at 4 and Invalid at 5.
    /// </summary>
    public enum ActionEnum {
        UNDEFINED = -1,
        Trash,
        Recycle,
        Ship,
        KillTrigger,

        // Linked-Junction validation statuses.
        Valid,
        Invalid
    }

    [XmlAttribute("Action")]
    public string ActionEnumStr = "Trash";
    protected ActionEnum _action = ActionEnum.UNDEFINED;
    [XmlAttribute("Target")]
    public string Target = string.Empty;
}
/// <summary>
/// Shipping settings placed as an entity. Its index size comes from the "Terminal" definition, and
/// failures are logged through GameStateManager rather than Debug. Idx defaults to -1 and Quota to
/// 0 when absent, and the other numeric fields default to zero.
/// </summary>
public class ShippingMeta : Entity {
    public ShippingMeta() : base() {
        // Empty constructor.
    }
    protected override float GetEntityWidth() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Terminal");
        if (def != null) {
            return def.Size.Width;
        }
        GameStateManager.LogError("[ShippingMeta::GetEntityWidth] Unable to find width!", null);
        return 0f;
    }
    protected override float GetEntityHeight() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Terminal");
        if (def != null) {
            return def.Size.Height;
        }
        GameStateManager.LogError("[ShippingMeta::GetEntityHeight] Unable to find height!", null);
        return 0f;
    }

    [XmlAttribute("Quota")]
    public int Quota = 0;
    [XmlAttribute("QuotaValue")]
    public float QuotaValue;
    [XmlAttribute("Max")]
    public int Max;
    [XmlAttribute("SurplusValue")]
    public float SurplusValue;
    [XmlAttribute("FailPenalty")]
    public float FailPenalty;
    [XmlAttribute("Idx")]
    public int Idx = -1;
}
/// <summary>
/// Junction settings sized by the "JunctionMeta" definition, carrying a starting direction and a
/// name to validate.
/// </summary>
public class JunctionMeta : Entity {
    public JunctionMeta() : base() {
        // Empty constructor.
    }
    protected override float GetEntityWidth() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("JunctionMeta");
        if (def != null) {
            return def.Size.Width;
        }
        Debug.LogError("[JunctionMeta::GetEntityWidth] Unable to find width!");
        return 0f;
    }
    protected override float GetEntityHeight() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("JunctionMeta");
        if (def != null) {
            return def.Size.Height;
        }
        Debug.LogError("[JunctionMeta::GetEntityHeight] Unable to find height!");
        return 0f;
    }

    public enum StartStateEnum {
        UNDEFINED = -1,
        North = 0,
        South = 1,
        East = 2,
        West = 3
    }

    public StartStateEnum StartState {
        // Cache parsing the Enum string attribute.
        get {
            // Enum.Parse with ignoreCase accepts names in any case and also numeric text, so both
            // "east" and "2" give East. The empty default throws ArgumentException, which is
            // logged and left UNDEFINED, so the parse and the log repeat on every read.
            if (this._startState == StartStateEnum.UNDEFINED) {
                try {
                    this._startState =
                        (StartStateEnum) Enum.Parse(
                            typeof(StartStateEnum),
                            this.StartStateString, true); // true == ignoreCase.
                }
                catch (ArgumentException) {
                    Debug.LogError("[LevelDefinition::JunctionMeta::Start] - Unhandled Start State String: \"" +
                        this.StartStateString + "\"!  Returning UNDEFINED.");
                    this._startState = StartStateEnum.UNDEFINED;
                }
                catch (System.Exception ex) {
                    GameStateManager.LogError("[LevelDefinition::JunctionMeta::Start] - Unhandled Exception: \"" +
                        ex.Message + "\"!  Returning UNDEFINED.", null);
                    this._startState = StartStateEnum.UNDEFINED;
                }
            }
            return this._startState;
        }
    }

    [XmlAttribute("StartState")]
    public string StartStateString = string.Empty;
    protected StartStateEnum _startState = StartStateEnum.UNDEFINED;
    [XmlAttribute("ValidateName")]
    public string ValidateName = string.Empty;
}
/// <summary>
/// Named action placed in the level, sized by the "Action" definition, with an effect color given
/// as "#RRGGBB" text.
/// </summary>
public class ActionEntity : Entity {
    public ActionEntity() : base() {
        // Empty constructor.
    }
    /// <summary>
    /// Color.clear, with all channels at 0, marks the cache as empty. A parsed color always has
    /// alpha 1, so once it is set it is never parsed again.
    /// </summary>
    public Color EffectColor {
        get {
            if (this._effectColor == Color.clear) {
                try {
                    // Characters 1 to 6 are read as three hex pairs after the leading '#';
                    // "#4000C0" gives red 64/255 (about 0.25), green 0 and blue 192/255 (about
                    // 0.75).
                    string hexRed = this._effectColorString.Substring(1, 2);
                    string hexGreen = this._effectColorString.Substring(3, 2);
                    string hexBlue = this._effectColorString.Substring(5, 2);

                    // Each channel is divided by 255. For example, "FF" gives 1, and "80"
                    // gives about 0.5.
                    float red = (int.Parse(hexRed,
                        System.Globalization.NumberStyles.HexNumber)) / 255f;
                    float green = (int.Parse(hexGreen,
                        System.Globalization.NumberStyles.HexNumber)) / 255f;
                    float blue = (int.Parse(hexBlue,
                        System.Globalization.NumberStyles.HexNumber)) / 255f;
                    this._effectColor = new Color(red, green, blue);
                }
                catch {
                    // Text without the '#', such as "FF8000", is too short for Substring(5, 2) and
                    // throws, as does a non-hex pair in int.Parse; both fall back to white, which
                    // is then cached.
                    Debug.LogWarning("[ActionEntity::EffectColor::Get] - Unable to parse color " +
                        this._effectColorString + "!  Defaulting to white.");
                    this._effectColor = Color.white;
                }
            }
            return this._effectColor;
        }
    }
    protected override float GetEntityWidth() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Action");
        if (def != null) {
            return def.Size.Width;
        }
        Debug.LogError("[ProcessorEntity::GetEntityWidth] Unable to find width!");
        return 0f;
    }
    protected override float GetEntityHeight() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("Action");
        if (def != null) {
            return def.Size.Height;
        }
        Debug.LogError("[ProcessorEntity::GetEntityHeight] Unable to find height!");
        return 0f;
    }

    [XmlAttribute("ActionName")]
    public string Action = string.Empty;

    [XmlAttribute("EffectColor")]
    public string _effectColorString = "#FFFFFF";
    protected Color _effectColor = Color.clear;
}
/// <summary>
/// Shunter settings sized by the "ShunterMeta" definition, with vertical and horizontal deltas
/// (default 0) and an effect color.
/// </summary>
public class ShunterMeta : Entity {
    public ShunterMeta() : base() {
        // Empty constructor.
    }
    public Color EffectColor {
        get {
            // Same "#RRGGBB" parsing and Color.clear cache as ActionEntity.EffectColor, falling
            // back to white on any parse failure.
            if (this._effectColor == Color.clear) {
                try {
                    string hexRed = this._effectColorString.Substring(1, 2);
                    string hexGreen = this._effectColorString.Substring(3, 2);
                    string hexBlue = this._effectColorString.Substring(5, 2);

                    float red = (int.Parse(hexRed,
                            System.Globalization.NumberStyles.HexNumber)) / 255f;
                    float green = (int.Parse(hexGreen,
                            System.Globalization.NumberStyles.HexNumber)) / 255f;
                    float blue = (int.Parse(hexBlue,
                            System.Globalization.NumberStyles.HexNumber)) / 255f;
                    this._effectColor = new Color(red, green, blue);
                }
                catch {
                    Debug.LogWarning("[ShunterMeta::EffectColor::Get] - Unable to parse color " +
                        this._effectColorString + "!  Defaulting to white.");
                    this._effectColor = Color.white;
                }
            }
            return this._effectColor;
        }
    }
    protected override float GetEntityWidth() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("ShunterMeta");
        if (def != null) {
            return def.Size.Width;
        }
        Debug.LogError("[ShunterMeta::GetEntityWidth] Unable to find width!");
        return 0f;
    }
    protected override float GetEntityHeight() {
        EntityDefinition def = OgmoLoader.Get().Project.GetEntityDef("ShunterMeta");
        if (def != null) {
            return def.Size.Height;
        }
        Debug.LogError("[ShunterMeta::GetEntityHeight] Unable to find height!");
        return 0f;
    }
    [XmlAttribute("VertDelta")]
    public int VertDelta = 0;
    [XmlAttribute("HorizDelta")]
    public int HorizDelta = 0;
    [XmlAttribute("EffectColor")]
    public string _effectColorString = "#FFFFFF";
    protected Color _effectColor = Color.clear;
}

/// <summary>
/// Container for the GameLogic element. Each list binds through XmlElement to repeated child
/// elements of that name with no wrapper element, so each Spawn element becomes one
/// SpawnpointEntity.
/// </summary>
public class GameLogic {
    public GameLogic() {
    }

    [XmlElement("Spawn")]
    public List<SpawnpointEntity> Spawn_Logic { get; set; }
    [XmlElement("GateStorage")]
    public List<GateStorageEntity> GateStorage_Logic { get; set; }
    [XmlElement("StockStorage")]
    public List<StockStorageEntity> StockStorage_Logic { get; set; }
    [XmlElement("Action")]
    public List<ActionEntity> Action_Logic { get; set; }
    [XmlElement("Processor")]
    public List<ProcessorEntity> Processor_Logic { get; set; }
    [XmlElement("Terminal")]
    public List<TerminalEntity> Terminal_Logic { get; set; }
    [XmlElement("JunctionMeta")]
    public List<JunctionMeta> Junction_MetaData { get; set; }
    [XmlElement("ShippingMeta")]
    public List<ShippingMeta> Shipping_MetaData { get; set; }
    [XmlElement("ShunterMeta")]
    public List<ShunterMeta> Shunter_Metadata { get; set; }

    /// <summary>
    /// Walks all nine lists in a fixed order; each must be non-null, since foreach over a null list
    /// throws.
    /// </summary>
    public override string ToString() {
        string ret = "[GameLogic]\n";
        foreach (SpawnpointEntity entityObj in this.Spawn_Logic) {
            ret += entityObj.ToString() + "\n";
        }
        foreach (GateStorageEntity entityObj in this.GateStorage_Logic) {
            ret += entityObj.ToString() + "\n";
        }
        foreach (StockStorageEntity entityObj in this.StockStorage_Logic) {
            ret += entityObj.ToString() + "\n";
        }
        foreach (ActionEntity entityObj in this.Action_Logic) {
            ret += entityObj.ToString() + "\n";
        }
        foreach (ProcessorEntity entityObj in this.Processor_Logic) {
            ret += entityObj.ToString() + "\n";
        }
        foreach (TerminalEntity entityObj in this.Terminal_Logic) {
            ret += entityObj.ToString() + "\n";
        }
        foreach (JunctionMeta entityObj in this.Junction_MetaData) {
            ret += entityObj.ToString() + "\n";
        }
        foreach (ShippingMeta entityObj in this.Shipping_MetaData) {
            ret += entityObj.ToString() + "\n";
        }
        foreach (ShunterMeta entityObj in this.Shunter_Metadata) {
            ret += entityObj.ToString() + "\n";
        }
        return ret;
    }
}

/// <summary>
/// Root object read from a "level" element; call Parse after deserialization and before using any
/// layer.
/// </summary>
[XmlRoot("level")]
public class LevelDefinition {
    public LevelDefinition() {
    }
    /// <summary>
    /// Has no serialization attribute, so XmlSerializer maps it to a child element named Path.
    /// </summary>
    public string Path { get; set; }

    [XmlElement("GameLogic")]
    public GameLogic Logic { get; set; }

    [XmlAttribute("width")]
    public int Width;
    [XmlAttribute("height")]
    public int Height;
    [XmlAttribute("Name")]
    public string LevelName = string.Empty;
    /// <summary>
    /// When an attribute is missing, its default applies: 60 seconds, a start speed of 0.5, and a
    /// trash penalty of -5.
    /// </summary>
    [XmlAttribute("TimeInSeconds")]
    public int TimeInSeconds = 60;
    [XmlAttribute("StartSpeed")]
    public float StartSpeed = 0.5f;
    [XmlAttribute("Background")]
    public string Background = string.Empty;
    [XmlAttribute("ForegroundOver")]
    public string ForegroundOver = string.Empty;
    [XmlAttribute("ForegroundUnder")]
    public string ForegroundUnder = string.Empty;
    [XmlAttribute("TrashPenalty")]
    public float TrashPenalty = -5f;

    /// <summary>
    /// Each layer starts as an empty instance. An element missing from the XML therefore leaves a
    /// layer with null data, which Parse skips and whose lookups log "not initialized" instead of
    /// throwing.
    /// </summary>
    [XmlElement("Char_Navigation")]
    public LogicLayer Char_Navigation = new LogicLayer();
    [XmlElement("Char_Portal")]
    public LogicLayer Char_Portal = new LogicLayer();
    [XmlElement("BeltsL_Logic")]
    public LogicLayer BeltsL_Logic = new LogicLayer();
    [XmlElement("BeltsR_Logic")]
    public LogicLayer BeltsR_Logic = new LogicLayer();
    [XmlElement("BeltsU_Logic")]
    public LogicLayer BeltsU_Logic = new LogicLayer();
    [XmlElement("BeltsD_Logic")]
    public LogicLayer BeltsD_Logic = new LogicLayer();
    
    [XmlElement("Pipes_Bkgd")]
    public RenderLayer Pipes_Bkgd = new RenderLayer();
    [XmlElement("Belts_Frgd")]
    public RenderLayer Belts_Frgd = new RenderLayer();
    [XmlElement("Processors_Frgd")]
    public RenderLayer Processors_Frgd = new RenderLayer();
    [XmlElement("Pipes_Frgd")]
    public RenderLayer Pipes_Frgd = new RenderLayer();
    [XmlElement("Belts_Bkgd")]
    public RenderLayer Belts_Bkgd = new RenderLayer();
    [XmlElement("Char_Bkgd")]
    public RenderLayer Char_Bkgd = new RenderLayer();
    [XmlElement("Char_Frgd")]
    public RenderLayer Char_Frgd = new RenderLayer();
    [XmlElement("Signs_Bkgd")]
    public RenderLayer Signs_Bkgd = new RenderLayer();
    [XmlElement("Signs_Frgd")]
    public RenderLayer Signs_Frgd = new RenderLayer();
    [XmlElement("SpecialCases")]
    public RenderLayer SpecialCases = new RenderLayer();
    
    /// <summary>
    /// Turns the raw text of every layer into lookup arrays, passing each field's own name for log
    /// messages. The logic layers come first, and a RenderLayer with a non-numeric value throws out
    /// of this method, leaving the render layers after it unparsed.
    /// </summary>
    public void Parse() {
        this.Char_Navigation.Init("Char_Navigation");
        this.Char_Portal.Init("Char_Portal");
        this.BeltsL_Logic.Init("BeltsL_Logic");
        this.BeltsR_Logic.Init("BeltsR_Logic");
        this.BeltsU_Logic.Init("BeltsU_Logic");
        this.BeltsD_Logic.Init("BeltsD_Logic");
        
        this.Pipes_Bkgd.Init("Pipes_Bkgd");
        this.Belts_Frgd.Init("Belts_Frgd");
        this.Processors_Frgd.Init("Processors_Frgd");
        this.Pipes_Frgd.Init("Pipes_Frgd");
        this.Belts_Bkgd.Init("Belts_Bkgd");
        this.Char_Bkgd.Init("Char_Bkgd");
        this.Char_Frgd.Init("Char_Frgd");
        this.Signs_Bkgd.Init("Signs_Bkgd");
        this.Signs_Frgd.Init("Signs_Frgd");
        this.SpecialCases.Init("SpecialCases");
    }

    /// <summary>
    /// Needs Logic to be set, since it calls Logic.ToString directly.
    /// </summary>
    public override string ToString() {
        string ret =  "[LevelDefinition - " +
            "width=\"" + this.Width + "\" height=\"" + this.Height + "\"]\n";
        ret += this.Logic.ToString();
        return ret;
    }
}

// END OF FILE //
