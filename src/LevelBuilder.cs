/*
 * Turns the loaded level data into a running level: a fixed 16×12 grid of LogicCell objects,
 * pooled sprite renderables, logic entities and junctions. It also answers cell lookups by grid
 * index or by world position, and turns a level index or an unlocked-cutscene flag into a
 * week-sized playlist of level names read from a text listing. Start must run first. It creates
 * one holder GameObject with a Recycler per layer and fills the playfield. After that, BuildLevel
 * recycles the previous level and loads new data through OgmoLoader. It then applies the logic
 * layers, the entity layers and the render layers in that order, syncs GameStateManager and fits
 * the main camera to the built level's size. The LevelBuilder on the main camera is shared through
 * a static instance that OnEnable and OnDisable keep current.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelBuilder : MonoBehaviour
{
    #region Member Vars

    /// <summary>
    /// Static singleton slot, set by OnEnable and cleared by OnDisable; while it is null, Get()
    /// looks the component up on the main camera again.
    /// </summary>
    protected static LevelBuilder _instance = null;
    /// <summary>
    /// Cached TextAsset of the level listing; the LevelListingAsset getter fills it lazily and
    /// retries on every access while it is still null.
    /// </summary>
    private TextAsset _levelListingAsset = null;
    /// <summary>
    /// Lines of the listing, one level name per entry; they are re-split whenever this is null or
    /// empty.
    /// </summary>
    private string[] _levelListing = null;

    [Header("Renderables")]
    public OgmoRenderable pipeRendPrefab = null;
    /// <summary>
    /// Each [HideInInspector] GameObject below is a holder created by CreateHolder in Start;
    /// spawned renderables or logic objects are parented under it, and its Recycler lets
    /// RecycleAllLayers pull them all back at once.
    /// </summary>
    [HideInInspector] public GameObject pipeRends;
    public BeltRenderable beltRendPrefab = null;
    [HideInInspector] public GameObject beltRends;
    public OgmoRenderable procRendPrefab = null;
    [HideInInspector] public GameObject procRends;
    public OgmoRenderable charBkgdRendPrefab = null;
    [HideInInspector] public GameObject charBkgdRends;
    public OgmoRenderable signBkgdRendPrefab = null;
    [HideInInspector] public GameObject signRends;

    [Header("Logics")]
    public Junction junctionLogicPrefab = null;
    /// <summary>
    /// Holder for the junctions that AssignLogicLayer spawns; it is private, unlike the other
    /// holders, but it is recycled the same way.
    /// </summary>
    private GameObject junctionLogic;
    public Spawnpoint spawnEntityPrefab = null;
    [HideInInspector] public GameObject spawnEntities;
    public GateStorage gateEntityPrefab = null;
    [HideInInspector] public GameObject gateEntities;
    public StockStorage stockEntityPrefab = null;
    [HideInInspector] public GameObject stockEntities;
    public Processor processorEntityPrefab = null;
    [HideInInspector] public GameObject processorEntities;
    public Terminal terminalEntityPrefab = null;
    [HideInInspector] public GameObject terminalEntities;
    public ActionLogic actionEntityPrefab = null;
    [HideInInspector] public GameObject actionEntities;
    public ShunterLogic shunterEntityPrefab = null;
    [HideInInspector] public GameObject shunterEntities;

    [Header("Background Image")]
    public FullscreenImage backgroundImg = null;

    [Header("Foreground Image")]
    public FullscreenImage foregroundImg = null;

    [SerializeField]
    public LogicCell[,] playfield = new LogicCell[16, 12];
    [SerializeField]
    public PlaceholderWidget DEBUG_PlaceholderWidgetPrefab;

    /// <summary>
    /// False only while a LoadLevel call is inside BuildLevel; it is not set anywhere else here.
    /// </summary>
    public static bool IsLevelBuilt = false;
    public float augment;

    public RectTransform canvasXform;                                                            

    /// <summary>
    /// Holds the parsed level only during BuildLevel, which sets it back to null once the timer has
    /// started.
    /// </summary>
    public LevelDefinition currentLevelDef = null;
    /// <summary>
    /// Width and height of the most recently built RenderLayer. Every BuildRenderLayer and
    /// BuildSpecialCasesLayer call overwrites it, so after AssignRenderLayer it holds the
    /// SpecialCases layer's size, which the camera fitting then uses.
    /// </summary>
    public Vector2 currentLevelDims = new Vector2();
    /// <summary>
    /// Short level ID taken from the level path. An empty value means no level is loaded, and
    /// RecycleAllLayers uses that to skip clearing the images.
    /// </summary>
    protected string currentLevelName = string.Empty;
    #endregion // Member Vars

    #region Static Interfaces

    /// <summary>
    /// Returns the LevelBuilder instance to all who ask
    /// </summary>
    /// <returns></returns>
    public static LevelBuilder Get() {
        // Lazy fallback: if nothing has registered through OnEnable, the component on Camera.main
        // is used, so this needs a main camera in the scene.
        if( (null == _instance) ) {
            GameObject go = Camera.main.gameObject;
            _instance = go.GetComponent<LevelBuilder>();
        }
        return _instance;
    }

    /// <summary>
    /// Bounds-checked lookup that returns null instead of throwing for a null grid or any index
    /// outside the array; for the 16×12 grid, (16, 0) and (-1, 5) both give null.
    /// </summary>
    public static LogicCell GetCell(int x, int y, LogicCell[,] playfield) {
        if( ( null == playfield ) ) {
            return null;
        } else if( ( ( 0 > x ) || ( 0 > y ) ||
            ( x >= playfield.GetLength(0) ) || ( y >= playfield.GetLength(1) ) ) ) {
            return null;
        } else {
            return playfield[x, y];
        }
    }

    #endregion // Static Interfaces

    #region Member Interfaces

    /// <summary>
    /// Retrieves a LogicCell from the member playfield
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public LogicCell GetCell(int x, int y) {
        // Same bounds-checked lookup, applied to this instance's playfield.
        return GetCell(x, y, playfield);
    }

    /// <summary>
    /// Mostly to be used by IEndDragHandler-driven pieces in the UI, this will retrieve
    /// the LogicCell at a specified screen position
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public LogicCell GetCellAtPos(Vector3 pos) {
        // Maps a world position to a grid index by undoing the pipe holder's transform and
        // flooring. With the holder at y = 11 and scaled −1 on Y, world (3.4, 9.2) becomes local
        // (3.4, 1.8), which is cell (3, 1).
        int xIdx = 0;
        int yIdx = 0;
        if( null == pipeRends ) {
            Debug.LogError("Unable to find pipeRends, so GetCellAtPos can't do a reverse inverse transform to get pos!");
            // Without a holder there is no transform to undo, so the raw world coordinates are
            // floored and used as indices directly.
            xIdx = Mathf.FloorToInt(pos.x);
            yIdx = Mathf.FloorToInt(pos.y);
        } else {
            Vector3 localPos = pipeRends.transform.worldToLocalMatrix.MultiplyPoint(pos);
            xIdx = Mathf.FloorToInt(localPos.x);
            yIdx = Mathf.FloorToInt(localPos.y);
        }
        return GetCell(xIdx, yIdx);
    }


    #endregion // Member Interfaces

    #region Unity Overrides

    /// <summary>
    /// Ensure our singleton is set, fo sho'!
    /// </summary>
    void OnEnable() {
        // Registering here, and clearing in OnDisable, keeps the static instance pointing only at
        // an enabled builder.
        _instance = this;
    }
    void OnDisable() {
        _instance = null;
    }
    void OnDestroy() {
    }

    #endregion // Unity Overrides

    #region Level List Interfaces

    /// <summary>
    /// Retrieve this project's level listings
    /// </summary>
    protected TextAsset LevelListingAsset {
        // Loads Resources/Levels/LevelListing on first use; if it is missing, the error is logged
        // and null is returned, and the load is tried again on the next access.
        get {
            // Okay, try to lazy load the list.
            if( null == _levelListingAsset ) {
                _levelListingAsset = Resources.Load<TextAsset>("Levels/LevelListing");
                if( null == _levelListingAsset ) {
                    GameStateManager.LogError("Unable to load \"Assets/Resources/Levels/LevelListing.txt\".  Please execute [Factory > Import All OGMO Files].");
                }
            }
            return _levelListingAsset;
        }
    }

    /// <summary>
    /// Splits the asset's trimmed text on '\n', so "a\nb\n" gives ["a", "b"]. With CRLF endings
    /// every entry except the last keeps a trailing '\r', and BuildLevel's Trim on the level name
    /// removes it.
    /// </summary>
    public string[] LevelListing {
        get {
            if( ( null == _levelListing ) ||
                ( 0 >= _levelListing.Length ) ) {
                if( null != LevelListingAsset ) {
                    _levelListing = LevelListingAsset.text.Trim().Split('\n');
                }
            }
            return _levelListing;
        }
    }

    /// <summary>
    /// Collects the levels from levelIdx up to the end of its week, which ends just before the next
    /// multiple of LEVELS_PER_WEEK, or at the end of the listing. It returns false, with an empty
    /// list and no cutscene, for an index outside the listing.
    /// </summary>
    public bool GetLevelPlaylist(int levelIdx, out List<string> retVals, out GameStateManager.UnlockedCutscenesEnum cutsceneToUnlock) {
        retVals = new List<string>();
        string[] levelListing = LevelListing;
        cutsceneToUnlock = GameStateManager.UnlockedCutscenesEnum.None;
        if( ( 0 > levelIdx ) ||
            ( levelIdx >= levelListing.Length ) ) {
            return false;
        }

        // We'll pick this up after trying this...
        cutsceneToUnlock = (GameStateManager.UnlockedCutscenesEnum)(1 << ((levelIdx / SaveDataV00.LEVELS_PER_WEEK) + 1));

        // Otherwise we're good to go!
        do {
            // The cutscene to unlock is bit (week + 1), where week is levelIdx / LEVELS_PER_WEEK.
            // The loop then adds entries until the incremented index hits a week boundary or the
            // list end. If LEVELS_PER_WEEK were 5, index 7 would add entries 7, 8 and 9 and unlock
            // bit 2 (value 4).
            retVals.Add(levelListing[ levelIdx ]);
        } while( ( 0 != ( ++levelIdx % SaveDataV00.LEVELS_PER_WEEK ) ) && ( levelIdx < levelListing.Length ) );

        // Otherwise, always succeed!
        return true;
    }

    /// <summary>
    /// Inverse of the index overload. Given the cutscene flag unlocked by one week, it returns the
    /// playlist of the following week and the flag that week will unlock, and it refuses None and
    /// both ending flags.
    /// </summary>
    public bool GetLevelPlaylist(GameStateManager.UnlockedCutscenesEnum cutscene, out List<string> retVals, out GameStateManager.UnlockedCutscenesEnum cutsceneToUnlock) {
        retVals = new List<string>();
        string[] levelListing = LevelListing;
        cutsceneToUnlock = GameStateManager.UnlockedCutscenesEnum.None;
        if( ( GameStateManager.UnlockedCutscenesEnum.None == cutscene ) ||
            ( GameStateManager.UnlockedCutscenesEnum.BadEnding == cutscene ) ||
            ( GameStateManager.UnlockedCutscenesEnum.OkayEnding == cutscene ) ) {
            return false;
        }
        
        // Otherwise we're good to go!
        int levelIdx = 0;
        // The flag is treated as a single set bit: cutsceneToUnlock is the next bit up, and the
        // loop below converts the bit position into a level index.
        int cutsceneAsInt = (int)cutscene;
        // Shifting left by one gives the flag the returned week unlocks, which matches the index
        // overload's bit (week + 1) for that same week.
        cutsceneToUnlock = (GameStateManager.UnlockedCutscenesEnum)(cutsceneAsInt << 1);
        // Look to see if any of the *lower* bits (Levels/Cutscenes) are set
        while( 0 == ( cutsceneAsInt & 1 ) ) {
            // Each trailing zero bit advances one week, so flag value 2 (bit 1) starts at index
            // LEVELS_PER_WEEK and flag value 4 starts at 2 × LEVELS_PER_WEEK.
            levelIdx += SaveDataV00.LEVELS_PER_WEEK;
            cutsceneAsInt >>= 1;
        }
        // A flag whose week lies past the listing produces no playlist, but cutsceneToUnlock has
        // already been set to the shifted value.
        if( levelIdx >= levelListing.Length ) {
            return false;
        }
        // Otherwise we're good to go!
        do {
            // Same week-bounded collection as the index overload: it stops when the next index is
            // a multiple of LEVELS_PER_WEEK or falls outside the listing.
            retVals.Add(levelListing[ levelIdx ]);
        } while( ( 0 != ( ++levelIdx % SaveDataV00.LEVELS_PER_WEEK ) ) && ( levelIdx < levelListing.Length ) );

        // Otherwise, always succeed!
        return true;
    }

    #endregion // Level List Interfaces

    #region GameObject Instantiation

    /// <summary>
    /// Retrieves the center of the current level, correctly translating it
    /// into Unity's absoluteness...
    /// </summary>
    public Vector2 CurrentLevelCenter {
        // Halves the stored dimensions and lowers Y by one; for 16×12 that gives (8, 5). Only the
        // Y value is used, for the camera height in BuildLevel.
        get { return new Vector2((currentLevelDims.x / 2.0f), ( currentLevelDims.y / 2.0f ) - 1.0f ); }
    }

    /// <summary>
    /// Creates an empty GameObject in the scene to house instance renderables
    /// </summary>
    /// <param name="root"></param>
    /// <param name="prefab"></param>
    /// <param name="rootName"></param>
    protected void CreateHolder<T>(ref GameObject root, T prefab, string rootName, float zDepth = 0.0f)
        where T : PooledMonoBehaviour {
        // Create a root for these GameObjects
        if( null == root ) {
            // The holder is created only once; later calls reuse the existing object but still
            // re-place it below.
            root = new GameObject( rootName );
        }

        // Make sure it has a Recycler...
        if( null == root.GetComponent<Recycler>() ) {
            // A Recycler is added only if none exists, so the pool is initialised with the prefab
            // only once per holder.
            Recycler aPool = root.AddComponent<Recycler>();
            aPool.Init<T>( prefab );
        }
        
        // Set it down at the right height
        root.transform.position = new Vector3(0.0f, ( ( (float)OgmoLoader.Get().Level.Height ) / 40.0f ) - 1.0f, zDepth);
        // The −1 Y scale makes row indices grow downward in world space. With the root at y = 11,
        // row 0 draws at y = 11 and row 11 at y = 0, which keeps grid and world positions in step.
        root.transform.localScale = new Vector3(1.0f, -1.0f, 1.0f);
    }

    /// <summary>
    /// Callback handed to every LogicCell in Start; it records the triggered cell for replays only
    /// when a GameStateManager and its replay recorder both exist.
    /// </summary>
    private void OnLogicCellTriggered(LogicCell cell) {
        GameStateManager gsm = GameStateManager.Get(false);
        if (null != gsm) {
            if (null != gsm.replays) {
                gsm.replays.RecordClick(cell);
            }
        }
    }

    #endregion // GameObject Instantiation

    #region MonoBehaviours

    /// <summary>
    /// Static, so the empty-cell error in Update is logged at most once for the whole session, not
    /// once per builder.
    /// </summary>
    private static bool DEBUG_NotifyOfFailureOnce = true;

    void Start() {
        // Order matters: holders are created before any level can be built, because BuildLevel and
        // AssignLogicLayer read their transforms, and the playfield is filled before Update and
        // RecycleAllLayers touch the cells.
        OgmoLoader levelData = OgmoLoader.Get();

        // The Recyclers give us a consistent hook to yank all GameObjects out of
        // every time we need to rebuild
        CreateHolder(ref pipeRends, pipeRendPrefab, "Pipe Renderables");
        // CreateHolder infers T from each prefab's type, so each Recycler pools exactly that
        // prefab.
        CreateHolder(ref beltRends, beltRendPrefab, "Belt Renderables");
        CreateHolder(ref procRends, procRendPrefab, "Processor Renderables");
        CreateHolder(ref charBkgdRends, charBkgdRendPrefab, "Background Parts");
        CreateHolder(ref signRends, signBkgdRendPrefab, "Background Sign");
        CreateHolder(ref junctionLogic, junctionLogicPrefab, "Junction Logic");
        CreateHolder(ref spawnEntities, spawnEntityPrefab, "Spawnpoints");
        CreateHolder(ref gateEntities, gateEntityPrefab, "Gate Storage");
        CreateHolder(ref stockEntities, stockEntityPrefab, "Stock Storage");
        CreateHolder(ref processorEntities, processorEntityPrefab, "Processors");
        CreateHolder(ref terminalEntities, terminalEntityPrefab, "Terminals");
        CreateHolder(ref actionEntities, actionEntityPrefab, "Actions");
        CreateHolder(ref shunterEntities, shunterEntityPrefab, "Shunters");

        // Create all of our tiles
        for ( int yy = 0; yy < playfield.GetLength(1); ++yy ) {
            for ( int xx = 0; xx < playfield.GetLength(0); ++xx ) {
                // Row-major fill that gives each cell its own coordinates and the replay callback;
                // after this no playfield slot is null.
                playfield[xx, yy] = new LogicCell(xx, yy, OnLogicCellTriggered);
            }
        }

        // Set up a pool for some placeholder widget prefabber
        if (Debug.isDebugBuild) {
            // Debug builds get a pool for the placeholder widget prefab; in other builds the
            // prefab reference is dropped so nothing can spawn it.
            ObjectPool.CreatePool(DEBUG_PlaceholderWidgetPrefab);
        } else{
            DEBUG_PlaceholderWidgetPrefab = null;
        }
    }

    /// <summary>
    /// Marks the level as unbuilt for the duration of BuildLevel; if BuildLevel throws, the flag
    /// stays false.
    /// </summary>
    public static void LoadLevel(string level) {
        IsLevelBuilt = false;
        Get().BuildLevel( level );
        IsLevelBuilt = true;
    }

    /// <summary>
    /// Ticks every cell each frame in row-major order and, in debug builds, also draws each cell's
    /// debug boxes and arrows.
    /// </summary>
    void Update () {
        for ( int yy = 0; yy < playfield.GetLength(1); ++yy ) {
            for ( int xx = 0; xx < playfield.GetLength(0); ++xx ) {
                if ( null == playfield[xx, yy] ) {
                    if (Debug.isDebugBuild && DEBUG_NotifyOfFailureOnce) {
                        Debug.LogError("[LevelBuilder - Empty playfield entry!  (" + xx + "," + yy + ")]");
                        DEBUG_NotifyOfFailureOnce = false;
                    }
                    // Returning here stops the whole frame's update at the first empty slot, so
                    // none of the cells after it update either.
                    return;
                }
                // A cell's Update runs before its debug drawing, so the drawing reflects the state
                // from this frame.
                playfield[xx, yy].Update();

                // DEBUG!
                if (Debug.isDebugBuild) {
                    playfield[xx, yy].DEBUG_DrawBoxes();
                    if (null != beltRends) {
                        playfield[xx, yy].DEBUG_DrawArrows(beltRends.transform);
                    }
                }
            }
        }
	}

    private void RecycleLayer(GameObject parentTo) {
        if ( null == parentTo ) {
            return;
        }
        // Only holders that have a Recycler are emptied; a missing holder or Recycler is skipped
        // silently.
        Recycler recycler = parentTo.GetComponent<Recycler>();
        if ( recycler ) {
            recycler.RecycleAllChildren();
        }
    }

    /// <summary>
    /// Tears down the current level: it empties every holder, resets every cell, clears the images
    /// and unloads the level's resources. BuildLevel calls it first, and it needs the playfield to
    /// have been filled by Start.
    /// </summary>
    public void RecycleAllLayers() {
        RecycleLayer( pipeRends );
        RecycleLayer( beltRends );
        RecycleLayer( procRends );
        RecycleLayer( charBkgdRends );
        RecycleLayer( signRends );
        RecycleLayer( spawnEntities );
        RecycleLayer( gateEntities );
        RecycleLayer( stockEntities );
        RecycleLayer( processorEntities );
        RecycleLayer( terminalEntities );
        RecycleLayer( actionEntities );
        RecycleLayer( junctionLogic );
        RecycleLayer( shunterEntities );

        // Remove attachments to all belts
        for ( int yy = 0; yy < playfield.GetLength(1); ++yy ) {
            for ( int xx = 0; xx < playfield.GetLength(0); ++xx ) {
                // Per-cell reset so that belts, logics and attachments from the previous level do
                // not carry over into the next build.
                playfield[xx, yy].Reset();
            }
        }

        // Unload all background images 
        if (!string.IsNullOrEmpty(currentLevelName)) {
            // The images are cleared only when a level name is recorded, and the name is emptied
            // here so a second call skips this block.
            if ( backgroundImg ) {
                backgroundImg.ClearSprite();
            }
            if ( foregroundImg ) {
                foregroundImg.ClearSprite();
            }
            currentLevelName = string.Empty;
        }

        // Ditch the widgets as well...
        ResourceManager.Get().ResetSpawnedWidgetsCounter();
        // The spawned-widget counter is reset, then the "Level" resource group is unloaded and the
        // shared pool despawned; that group is the one the background loads below register into.
        ResourceManager.Get().Unload("Level");
        ResourceManager.Get().DespawnPool("Global Pool");
    }

    /// <summary>
    /// Builds the images for levels
    /// </summary>
    /// <param name="textureName"></param>
    private void BuildBackgroundLayer( string textureName ) {
        // Without the background image component, nothing is loaded and LevelWorld is left
        // unchanged.
        if ( null == backgroundImg ) {
            GameStateManager.LogError( "[LevelBuilder::BuildBackgroundLayer] - missing backgroundGO!", gameObject );
            return;
        }
        // An empty name or a failed load from Backgrounds into the "Level" group clears the
        // background and sets LevelWorld to None. This assumes GameStateManager.Get(false) returns
        // an instance.
        if ( ( string.Empty == textureName ) ||
             ( false == ResourceManager.Get().Load<Sprite>( textureName, "Backgrounds", "Level" ) ) ) {
            GameStateManager.LogWarning("Couldn't load Background [Backgrounds/" + textureName + "] for this level, \"" + currentLevelName + "\"", gameObject);
            backgroundImg.ClearSprite();
            GameStateManager.Get(false).LevelWorld = GameStateManager.LevelWorldEnum.None;
        }
        else {
            // After a successful load the sprite is fetched by name from ResourceManager and
            // shown.
            Sprite pSprite = ResourceManager.Get().FindPrefab<Sprite>( textureName );
            backgroundImg.AssignSprite( pSprite, string.Empty );
            // LevelWorld is chosen by exact match against four fixed texture names; any other name
            // falls back to None.
            if (textureName.Equals("bkgd_hf")) {
                GameStateManager.Get(false).LevelWorld = GameStateManager.LevelWorldEnum.Grocery;
            } else if (textureName.Equals("bkgd_hd")) {
                GameStateManager.Get(false).LevelWorld = GameStateManager.LevelWorldEnum.Bakery;
            } else if (textureName.Equals("bkgd_s")) {
                GameStateManager.Get(false).LevelWorld = GameStateManager.LevelWorldEnum.Brewery;
            } else if (textureName.Equals("bkgd_r")) {
                GameStateManager.Get(false).LevelWorld = GameStateManager.LevelWorldEnum.Convenience;
            } else {
                GameStateManager.Get(false).LevelWorld = GameStateManager.LevelWorldEnum.None;
            }
        }
    }
    /// <summary>
    /// Treats the text as newline-separated sprite names and assigns each one that loads to the
    /// given sorting layer; the callers check for null or empty text before calling.
    /// </summary>
    private void BuildForegroundLayer( string textures, string layer ) {
        // Text that is blank after trimming makes no changes at all.
        if ( ( null == foregroundImg ) ||
            ( string.IsNullOrEmpty( textures.Trim() ) ) ) {
            return;
        }
        string[] splitTextures = textures.Trim().Split( '\n' );
        for ( int ii = 0; ii < splitTextures.Length; ++ii ) {
            string sprite = splitTextures[ii].Trim();
            // A name that fails to load is logged and skipped, and the remaining names are still
            // tried.
            if ( false == ResourceManager.Get().Load<Sprite>( sprite, "Backgrounds", "Level" ) ) {
                GameStateManager.LogWarning( "Couldn't load ForegroundLayer, \"" + sprite + "\"", gameObject );
            }
            else {
                Sprite pSprite = ResourceManager.Get().FindPrefab<Sprite>( sprite );
                foregroundImg.AssignSprite( pSprite, layer );
            }
        }
    }
    /// <summary>
    /// Builds each and every render layer in the returned level
    /// </summary>
    private void BuildRenderLayer<T>(RenderLayer layer, string sortingLayer, T prefab, Transform parentTo) 
        where T : OgmoRenderable {
        // Ignore tiles marked -1
        for ( int jj = 0; jj < layer.Height; ++jj ) {
            // Row-major walk over the layer; a negative index means an empty tile and spawns
            // nothing.
            for ( int ii = 0; ii < layer.Width; ++ii ) {
                // This is the index of the specific sprite to use for this location
                int currIdx = layer.Get(ii, jj);
                if ( 0 <= currIdx ) {
                    // The renderable comes from the object pool and is parented with
                    // worldPositionStays false, so the local position and scale set below are in
                    // grid units under the holder.
                    T pOgmo = ObjectPool.Spawn<T>(prefab);
                    pOgmo.transform.SetParent( parentTo, false );
                    // In order to maintain parity with LogicCell positions, we push the layer 
                    // into negative Y space.  This leaves X and Z alone.
                    pOgmo.transform.localPosition = new Vector3( ii, jj );
                    // The −1 Y scale cancels the holder's flip, so the sprite draws upright while
                    // its position still follows the flipped grid.
                    pOgmo.transform.localScale = new Vector3( 1.0f, -1.0f, 1.0f );
                    pOgmo.SpriteRend.sortingLayerName = sortingLayer;

                    // Sort index is the row, plus one for sprite index 0. For row 3, index 0 sorts
                    // at 4 and any other index at 3, so index 0 draws above its row's other tiles.
                    pOgmo.SortIndex = jj + ( ( 0 == currIdx ) ? 1 : 0 );

                    // Binds the renderable to the cell at the same coordinates; a tile outside the
                    // 16×12 grid gets null.
                    pOgmo.Init( GetCell( ii, jj, playfield ) );
                    if ( null != pOgmo.SquishPivot ) {
                        if ( ( Mathf.Abs( pOgmo.SquishPivot.localPosition.y ) % 0.5f ) > 0.0f ) {
                            Debug.Log( "Hey! " + pOgmo.SquishPivot.localPosition.y + "!" );
                        }
                    }
                    // The pivot is reset before ActiveSprite is set, so a reused pooled object
                    // starts from a reset pivot each time it is spawned.
                    pOgmo.ForceResetSquishPivot();  // Force a reset
                    // Cautionary!
                    pOgmo.ActiveSprite = currIdx;
                }
            }
        }
        // Save off this layer's dimensions
        currentLevelDims.Set(layer.Width, layer.Height);
    }

    /// <summary>
    /// Reads the special-cases layer: index 0 hangs a lamp chain from the GameStateManager's lamp
    /// supply, −1 is empty, and any other value is logged as unhandled.
    /// </summary>
    private void BuildSpecialCasesLayer( RenderLayer layer, string sortingLayer ) {
        for( int yy = 0; yy < layer.Height; ++yy ) {
            for( int xx = 0; xx < layer.Width; ++xx ) {
                int currIdx = layer.Get(xx, yy);
                if( 0 == currIdx ) {
                    Lamp lamp = GameStateManager.Get( false ).GetNextLamp();
                    if( null != lamp ) {
                        // Arguments are the column centre as a fraction of layer width, the row
                        // plus 0.75, and a position with Y flipped. On a 16×12 layer, cell (3, 2)
                        // gives 0.21875, 2.75 and (3.5, 8.5).
                        lamp.CreateChain( ( xx + 0.5f ) / layer.Width, yy + 0.75f, new Vector2( xx + 0.5f, layer.Height - yy - 1.5f ) );
                    } else {
                        Debug.LogError( "Out of lamps!" );
                    }
                } else if( -1 == currIdx ) {
                    // Empty .. do nothing?
                }
                // Otherwise punt!
                else {
                    // Unknown indices only log an error; the walk continues with the next tile.
                    Debug.LogError( "Unhandled special case: " + currIdx );
                }
            }
        }
        // Save off this layer's dimensions
        currentLevelDims.Set(layer.Width, layer.Height);
    }

    private void AssignWidgetDisplays( RenderLayer layer ) {
        // Ignore tiles marked -1
        for ( int jj = 0; jj < layer.Height; ++jj ) {
            for ( int ii = 0; ii < layer.Width; ++ii ) {
                // This is the index of the specific sprite to use for this location
                int currIdx = layer.Get(ii, jj);
                // Sign index 2 shows shippable widget 0 and index 4 shows widget 1; the name is
                // sent to every renderable on that cell, so this must run after the render layers
                // exist.
                if ( ( 2 == currIdx ) || ( 4 == currIdx ) ) {
                    string sprite = WidgetBuilder.Get().GetShippableWidgetName(( ( 2 == currIdx ) ? 0 : 1 ) );
                    GetCell(ii, jj, playfield).BroadcastRenderableMessage("OnWidgetToStoreChanged", sprite);
                }
            }
        }
    }

    protected void SpawnNewJunction(int x, int y, Junction prefab, Transform parentTo, out Junction newJunction) {
        // The junction is pooled and parented with worldPositionStays false, so it sits at grid
        // (x, y) under the holder and keeps the prefab's Z.
        newJunction = ObjectPool.Spawn<Junction>(prefab);
        newJunction.transform.SetParent(parentTo, false);
        // In order to maintain parity with LogicCell positions, we push the layer 
        // into negative Y space.  This leaves X and Z alone.
        newJunction.transform.localPosition = new Vector3(x, y, newJunction.transform.localPosition.z);
        // The −1 Y scale cancels the holder's flip, the same as for render tiles.
        newJunction.transform.localScale = new Vector3(1.0f, -1.0f, 1.0f);
        newJunction.Init(GetCell(x, y, playfield));
        if ( Debug.isDebugBuild ) {
            newJunction.DEBUG_ImmediateDrawColor = Color.white;
        }
        // Each new junction starts by locking its cell against direction toggling;
        // UpdateJunctionLogic may unlock it later, and junctions still locked at the end of
        // AssignEntityLayers are deactivated.
        newJunction.Cell.canToggleDir = false;
    }

    protected void SpawnNewJunction(int x, int y, LogicLayer layer0, LogicLayer layer1, Junction prefab, Transform parentTo, out Junction newJunction) {
        // Debug-only colouring: the junction takes the first layer's grid colour, then a 50/50
        // blend with the second's, so a junction between red and blue layers draws purple.
        SpawnNewJunction( x, y, prefab, parentTo, out newJunction );
        if ( Debug.isDebugBuild ) {
            // Siiiiilly
            ProjectDefinition project = OgmoLoader.Get().Project;
            if ( null != project ) {
                Color resultColor = Color.white;
                LayerDefinition params0 = project.GetLayer( layer0.Name );
                if ( null != params0 ) {
                    GridLayerDefinition gridLayerParams = params0 as GridLayerDefinition;
                    if( null != gridLayerParams ) {
                        resultColor = gridLayerParams.Color.GetColor();
                    }
                }
                LayerDefinition params1 = project.GetLayer( layer1.Name );
                if ( null != params1 ) {
                    GridLayerDefinition gridLayerParams = params1 as GridLayerDefinition;
                    if( null != gridLayerParams ) {
                        // If only the second layer has a grid definition, the blend is with white,
                        // the default start colour.
                        resultColor = Color.Lerp( resultColor, gridLayerParams.Color.GetColor(), 0.5f );
                    }
                }
                newJunction.DEBUG_ImmediateDrawColor = resultColor;
            }
        }
    }

    /// <summary>
    /// Creates Gameplay Logic out of ketchup2googoo
    /// </summary>
    /// <param name="levelName"></param>
    /// <param name="entityName"></param>
    /// <param name="entity"></param>
    protected void BuildLogicEntity<E, P>( string entityName, E entity, P prefab, string levelName, Transform parentTo )
        where E : Entity
        where P : BaseLogic {
        // For a data-driven approach, we'll store what the sizes are for each entity type in the
        // entities' result metadata
        ProjectDefinition project = OgmoLoader.Get().Project;
        // Width and height come from the project's entity definition with the matching name and
        // are used only to reject entity types whose size is zero.
        float width = 0.0f;
        float height = 0.0f;
        Color entityColor = Color.red;
        // The first definition whose name matches wins; the colour stays red only until a match is
        // found.
        foreach ( EntityDefinition aDef in project.EntityDefinitions ) {
            if ( aDef.Name.Equals( entityName ) ) {
                width = aDef.Size.Width;
                height = aDef.Size.Height;
                entityColor = aDef.ImageDefinition.RectColor.GetColor();
                break;
            }
        }
        // Double check
        if ( ( Mathf.Approximately( width, 0.0f ) ) ||
             ( Mathf.Approximately( height, 0.0f ) ) ) {
            // A missing definition leaves both sizes at zero, so every entity of that name is
            // skipped.
            GameStateManager.LogError( "Ignoring entity layer for " + entityName + ": the dimensions are unusable (" + width + "," + height + ")" );
            return;
        }

        // Otherwise, set up to bake the String
        LogicCell logic = GetCell(entity.xIdx, entity.yIdx, playfield);
        // Entities placed outside the 16×12 grid have no cell and are skipped with an error.
        if ( null == logic ) {
            GameStateManager.LogError( "[BuildLogicEntity::" + entityName + "] - Unable to find logic cell which " +
                "associates to cell (" + entity.xIdx + "," + entity.yIdx + ").  Ignoring..." );
            return;
        }

        // Check for existing entities
        if( ( Debug.isDebugBuild ) &&
            ( null != logic.GetLogicOfType<P>() ) ) {
            // A second logic of the same type on one cell is only reported, in debug builds;
            // spawning goes ahead anyway.
            GameStateManager.LogError( "[BuildLogicEntity" + entityName + "] - LogicCell(" + entity.xIdx + "," + entity.yIdx + ") already houses a " + entityName + "!  " +
                "Is this intentional?" );
        }

        // The position is graphical, so we need to map from where it is to where it would be
        Vector3 localPos = parentTo.localToWorldMatrix.MultiplyPoint( new Vector3( entity.xIdx, entity.yIdx ) );

        // Ok, spawn 'em up!
        P newEntity = ObjectPool.Spawn<P>( prefab, localPos );
        // The −1 Y scale below cancels the holder's flip, as it does for render tiles.
        newEntity.transform.SetParent( parentTo );
        // In order to maintain parity with LogicCell positions, we push the layer 
        // into negative Y space.  This leaves X and Z alone.
        newEntity.transform.localScale = new Vector3( 1.0f, -1.0f, 1.0f );

        // Init the new entity'
        System.Type requested = typeof(P);
        // Dispatch is by exact prefab type P; the double cast through object converts the generic
        // values. A P not listed here spawns the object but never calls Init on it.
        if( requested == typeof(Spawnpoint) ) {
            Spawnpoint asSpawn = (Spawnpoint)(object)newEntity;
            InitSpawnEntity( (SpawnpointEntity)(object)entity, ref asSpawn, logic, levelName, entityColor );
        } else if( requested == typeof(GateStorage) ) {
            GateStorage asGate = (GateStorage)(object)newEntity;
            InitGateStorageEntity( (GateStorageEntity)(object)entity, ref asGate, logic, entityColor );
        } else if( requested == typeof(StockStorage) ) {
            StockStorage asStock = (StockStorage)(object)newEntity;
            InitStockStorageEntity( (StockStorageEntity)(object)entity, ref asStock, logic, entityColor );
        } else if( requested == typeof(Processor) ) {
            Processor asProc = (Processor)(object)newEntity;
            InitProcessorEntity( (ProcessorEntity)(object)entity, ref asProc, logic, entityColor );
        } else if( requested == typeof(ActionLogic) ) {
            ActionLogic asAction = (ActionLogic)(object)newEntity;
            InitActionEntity( (ActionEntity)(object)entity, ref asAction, logic, entityColor );
        } else if( requested == typeof(Terminal) ) {
            Terminal asTerm = (Terminal)(object)newEntity;
            InitTerminalEntity( (TerminalEntity)(object)entity, ref asTerm, logic, entityColor );
        } else if( requested == typeof(ShunterLogic) ) {
            ShunterLogic asShunt = (ShunterLogic)(object)newEntity;
            InitShunterEntity( (ShunterMeta)(object)entity, ref asShunt, logic, entityColor );
        }
    }

    protected void InitSpawnEntity(SpawnpointEntity entity, ref Spawnpoint newSpawnPoint, LogicCell logic, string levelName, Color entityColor) {
        // The level name is passed through so the spawn point can resolve its SpawnScript for this
        // level.
        newSpawnPoint.Init(logic, entity.SpawnScript, levelName, entityColor);
    }
    protected void InitGateStorageEntity(GateStorageEntity entity, ref GateStorage newGateStorage, LogicCell logic, Color entityColor) {
        // Colour and interactivity are set before Init, and the open state is applied after it.
        newGateStorage.DEBUG_ImmediateDrawColor = entityColor;
        newGateStorage.Interactable = entity.Interactable;
        newGateStorage.Init( logic );
        // An open gate is given the Empty direction once Init has bound it to its cell.
        if (entity.IsOpen) {
            newGateStorage.TryToAssignDir(LogicCell.DirectionEnum.Empty);
        }
    }
    protected void InitStockStorageEntity(StockStorageEntity entity, ref StockStorage newStockStorage, LogicCell logic, Color entityColor) {
        // Capacity is fixed at 5 for every stock storage, and the widget is overridden only when
        // the entity names one.
        newStockStorage.maxCount = 5;
        if( entity.Widget != string.Empty ) {
            newStockStorage.WidgetToStore = entity.Widget;
        }
        newStockStorage.DEBUG_ImmediateDrawColor = entityColor;
        newStockStorage.Init( logic );
        newStockStorage.Interactable = entity.Interactable;
    }
    protected void InitProcessorEntity(ProcessorEntity entity, ref Processor newProcessor, LogicCell logic, Color entityColor) {
        // All processor settings are copied before Init, which also receives the ParentedTo value
        // from the level data.
        newProcessor.duration = entity.Duration;
        newProcessor.DEBUG_ImmediateDrawColor = entityColor;
        newProcessor.IsEnabled = entity.StartEnabled;
        newProcessor.Interactable = entity.Interactable;
        newProcessor.mergeOneAtATime = entity.OneAtATime;
        // Each of the remaining Init helpers follows the same pattern: copy the level data onto
        // the logic object, then bind it to its cell.
        newProcessor.Init( logic, entity.ParentedTo );
    }
    protected void InitActionEntity(ActionEntity entity, ref ActionLogic action, LogicCell logic, Color entityColor) {
        action.DEBUG_ImmediateDrawColor = entityColor;
        action.action = entity.Action;
        action.effectColor = entity.EffectColor;
        action.Init( logic );
    }
    protected void InitTerminalEntity(TerminalEntity entity, ref Terminal newTerminal, LogicCell logic, Color entityColor) {
        newTerminal.DEBUG_ImmediateDrawColor = entityColor;
        newTerminal.action = entity.Action;
        newTerminal.target = entity.Target;
        newTerminal.Init( logic );
    }
    protected void InitShunterEntity(ShunterMeta entity, ref ShunterLogic newShunter, LogicCell logic, Color entityColor ) {
        newShunter.DEBUG_ImmediateDrawColor = entityColor;
        newShunter.horizOffset = entity.HorizDelta;
        newShunter.vertOffset = entity.VertDelta;
        newShunter.Init( logic );
    }

    protected Terminal UpdateTerminalLogic(ShippingMeta entity) {
        // Applies shipping metadata to the Terminal already built on the entity's cell, then
        // registers it with GameStateManager. It returns the terminal, or null, so the caller can
        // strike it from its list of terminals.
        ProjectDefinition project = OgmoLoader.Get().Project;
        float width = 0.0f;
        float height = 0.0f;
        foreach ( EntityDefinition aDef in project.EntityDefinitions ) {
            if ( aDef.Name.Equals( "ShippingMeta" ) ) {
                width = aDef.Size.Width;
                height = aDef.Size.Height;
                break;
            }
        }
        // Double check
        if ( ( width <= 0.0f ) ||
             ( height <= 0.0f ) ) {
            // A zero or negative size on the ShippingMeta definition rejects every shipping entry.
            GameStateManager.LogError( "Ignoring entity layer for ShippingMeta: the dimensions are unusable (" + width + "," + height + ")" );
            return null;
        }

        // Otherwise, get the critical components
        LogicCell logic = GetCell(entity.xIdx, entity.yIdx, playfield);
        Terminal term = null;
        // Only an exact Terminal type matches; a subclass on the cell would not be found.
        foreach ( var logicItem in logic.logics ) {
            if ( logicItem.GetType() == typeof(Terminal) ) {
                term = (Terminal)logicItem;
                break;
            }
        }

        // Check for errors
        if ( null == term ) {
            GameStateManager.LogError( "Couldn't find a terminal requested by ShippableMeta at (" + entity.xIdx + "," + entity.yIdx + ")" );
        } else {
            // Idx, max, quota, quota value, fail penalty and surplus value are copied onto the
            // terminal before it is registered.
            term.idx = entity.Idx;
            term.max = entity.Max;
            term.quota = entity.Quota;
            term.quotaValue = entity.QuotaValue;
            term.failPenalty = entity.FailPenalty;
            term.surplusValue = entity.SurplusValue;

            // Registration happens once for each matched metadata entry, so two entries on one
            // terminal register it twice.
            GameStateManager.Get( false ).AssignShippable( term );
        }
        return term;
    }

    /// <summary>
    /// Applies junction metadata to the Junction spawned by AssignLogicLayer on that cell: it sets
    /// the widget to validate, whether the cell can toggle, and the starting and valid directions.
    /// </summary>
    protected Junction UpdateJunctionLogic( JunctionMeta entity ) {
        ProjectDefinition project = OgmoLoader.Get().Project;
        float width = 0.0f;
        float height = 0.0f;
        foreach ( EntityDefinition aDef in project.EntityDefinitions ) {
            if ( aDef.Name.Equals( "JunctionMeta" ) ) {
                width = aDef.Size.Width;
                height = aDef.Size.Height;
                break;
            }
        }
        // Double check
        if ( ( width <= 0.0f ) ||
             ( height <= 0.0f ) ) {
            Debug.LogError( "Ignoring entity layer for JunctionMeta: the dimensions are unusable (" + width + "," + height + ")" );
            return null;
        }

        // Otherwise, get the critical components
        LogicCell logic = GetCell(entity.xIdx, entity.yIdx, playfield);
        Junction junc = null;
        // Only an exact Junction type matches among the cell's logics.
        foreach ( var logicItem in logic.logics ) {
            if ( logicItem.GetType() == typeof(Junction) ) {
                junc = (Junction)logicItem;
                break;
            }
        }

        // Check for errors
        if ( null == junc ) {
            GameStateManager.LogError( "Couldn't find a junction requested by JunctionMeta at (" + entity.xIdx + "," + entity.yIdx + ")" );
        } else {
            junc.WidgetToValidate = entity.ValidateName;
            // A validating junction locks its cell against toggling, and a non-validating one
            // unlocks it; this decides whether the cleanup in AssignEntityLayers keeps the
            // junction active.
            logic.canToggleDir = (!junc.ShouldValidate);
            logic.hasValidator = junc.ShouldValidate;

            // Try to set the state of the junction
            LogicCell.DirectionEnum dir = LogicCell.DirectionEnum.Idle;
            // Start states map one to one onto cell directions; any other state stays Idle.
            if ( entity.StartState == JunctionMeta.StartStateEnum.North ) {
                dir = LogicCell.DirectionEnum.North;
            } else if ( entity.StartState == JunctionMeta.StartStateEnum.South ) {
                dir = LogicCell.DirectionEnum.South;
            } else if ( entity.StartState == JunctionMeta.StartStateEnum.East ) {
                dir = LogicCell.DirectionEnum.East;
            } else if ( entity.StartState == JunctionMeta.StartStateEnum.West ) {
                dir = LogicCell.DirectionEnum.West;
            }
            // If the start direction is accepted, it becomes the valid direction and the cell's
            // next direction becomes the invalid one.
            if ( junc.TryToAssignDir( dir ) ) {
                junc.validDir = dir;
                // GetNextDir is read after the assignment succeeds, so it is taken relative to the
                // direction just set.
                junc.invalidDir = logic.GetNextDir();

                // DEBUG!
                if ( junc.validDir == junc.invalidDir ) {
                    Debug.LogWarning( "[LevelBuilder::UpdateJunctionLogic] - MetaData is trying to set validator cell (" + entity.xIdx + "," + entity.yIdx + ") to " +
                        "VALID:[" + junc.validDir.ToString() + "] INVALID:[" + junc.invalidDir.ToString() + "]!");
                }
            } else {
                Debug.LogWarning( "[LevelBuilder::UpdateJunctionLogic] - MetaData is trying to set cell (" + entity.xIdx + "," + entity.yIdx + ") to " +
                    entity.StartState.ToString() + " but can't!" );
                // When the start direction is rejected, the widget name is cleared, but the toggle
                // and validator flags set above stay as they were.
                junc.WidgetToValidate = string.Empty;
            }
        }

        return junc;
    }
    #endregion // MonoBehaviours

    #region Level_Builder
    /// <summary>
    /// Grid colour from the project's layer definition, with magenta when the project, the layer or
    /// a grid definition is missing; it is used only for debug drawing.
    /// </summary>
    private Color GetColorForLayer(ref LogicLayer layer) {
        ProjectDefinition projDef = OgmoLoader.Get().Project;
        if ( null != projDef ) {
            LayerDefinition layerDef = projDef.GetLayer(layer.Name);
            if ( null != layerDef ) {
                GridLayerDefinition gridLayerDef = layerDef as GridLayerDefinition;
                if ( null != gridLayerDef ) {
                    return gridLayerDef.Color.GetColor();
                }
            }
        }
        return Color.magenta;
    }
    /// <summary>
    /// Builds the render layers in a fixed order: pipe and belt backgrounds, processor frames, pipe
    /// and belt foregrounds, both character layers, sign overlays and underlays, then special
    /// cases, background and foregrounds. The special-cases layer is built last among the grid
    /// layers, so its size is what stays in currentLevelDims.
    /// </summary>
    private void AssignRenderLayer(ref LevelDefinition level) {

        // Do the actual rendering bits...
        // Pipes.
        BuildRenderLayer( level.Pipes_Bkgd, "Pipe Background", pipeRendPrefab, pipeRends.transform );

        // Belts.
        BuildRenderLayer( level.Belts_Bkgd, "Belt Background", beltRendPrefab, beltRends.transform );

        // Processor frames.
        BuildRenderLayer( level.Processors_Frgd, "Processor Foreground", procRendPrefab, procRends.transform );

        // Pipes.
        BuildRenderLayer( level.Pipes_Frgd, "Pipe Foreground", pipeRendPrefab, pipeRends.transform );

        // Belts.
        BuildRenderLayer( level.Belts_Frgd, "Belt Foreground", beltRendPrefab, beltRends.transform );

        // Characters (Frgd).'
        BuildRenderLayer( level.Char_Frgd, "Image Foreground", charBkgdRendPrefab, charBkgdRends.transform );

        // Characters (Bkgd).'
        BuildRenderLayer( level.Char_Bkgd, "Image Background", charBkgdRendPrefab, charBkgdRends.transform );

        // Sign overlays.
        BuildRenderLayer( level.Signs_Frgd, "Sign Overlays", signBkgdRendPrefab, signRends.transform );

        // Sign underlays.
        BuildRenderLayer( level.Signs_Bkgd, "Sign Underlays", signBkgdRendPrefab, signRends.transform );

        // Special Cases
        BuildSpecialCasesLayer( level.SpecialCases, "Images Foreground" );

        // Background
        BuildBackgroundLayer( level.Background );

        // Foreground
        if ( !string.IsNullOrEmpty( level.ForegroundOver ) ) {
            // Foreground-over and foreground-under images take two different sorting layers, and
            // each is built only when its text is non-empty.
            BuildForegroundLayer( level.ForegroundOver, "Image Frontground" );
        }
        if ( !string.IsNullOrEmpty( level.ForegroundUnder ) ) {
            BuildForegroundLayer( level.ForegroundUnder, "Image Foreground" );
        }
    }

    /// <summary>
    /// Rebuilds each cell's belt directions and walkability from the logic layers, then spawns a
    /// junction on every cell that holds more than one belt direction. It must run before
    /// AssignEntityLayers, which looks up these junctions and the cells' logics.
    /// </summary>
    private void AssignLogicLayer(ref LevelDefinition level) {
        // One colour per direction layer, read once here for the debug tint used below.
        Color upColor = GetColorForLayer( ref level.BeltsU_Logic );
        Color rightColor = GetColorForLayer( ref level.BeltsR_Logic );
        Color downColor = GetColorForLayer( ref level.BeltsD_Logic );
        Color leftColor = GetColorForLayer( ref level.BeltsL_Logic );

        // DEBUG!
        bool setHiro = false;
        // The debug character is hidden first and shown again only if a walkable cell is found.
        if ( null != GameStateManager.Get( false ).hiroGO ) {
            GameStateManager.Get( false ).hiroGO.gameObject.SetActive( false );
        }

        // Set up tiles
        for ( int yy = 0; yy < playfield.GetLength(1); ++yy ) {
            for ( int xx = 0; xx < playfield.GetLength(0); ++xx ) {
                // Reset anything that might still be stale...
                playfield[xx, yy].Init();
                // The debug tint defaults to black; when several directions are set, the last one
                // checked wins, in the order up, down, left, right.
                playfield[xx, yy].DEBUG_ImmediateDrawColor = Color.black;
                // ScreenPos uses the belt holder's matrix, so the holders from Start must exist;
                // grid (0, 0) maps to the holder's origin.
                playfield[xx, yy].ScreenPos = beltRends.transform.localToWorldMatrix.MultiplyPoint( new Vector3( xx, yy, 0.0f ) );

                // Each direction layer adds its direction to the cell, so one cell can take up to
                // four directions.
                if ( level.BeltsU_Logic.Get(xx, yy) ) {
                    playfield[xx, yy].AddDir(LogicCell.DirectionEnum.North);
                    playfield[xx, yy].DEBUG_ImmediateDrawColor = upColor;
                }
                if ( level.BeltsD_Logic.Get(xx, yy) ) {
                    playfield[xx, yy].AddDir(LogicCell.DirectionEnum.South);
                    playfield[xx, yy].DEBUG_ImmediateDrawColor = downColor;
                }
                if ( level.BeltsL_Logic.Get(xx, yy) ) {
                    playfield[xx, yy].AddDir(LogicCell.DirectionEnum.West);
                    playfield[xx, yy].DEBUG_ImmediateDrawColor = leftColor;
                }
                if ( level.BeltsR_Logic.Get(xx, yy) ) {
                    playfield[xx, yy].AddDir(LogicCell.DirectionEnum.East);
                    playfield[xx, yy].DEBUG_ImmediateDrawColor = rightColor;
                }

                // Set node
                if ( level.Char_Navigation.Get( xx, yy ) ) {
                    // A navigable cell is a Portal if the portal layer is also set, otherwise
                    // Walkable; non-navigable cells are Empty.
                    if( level.Char_Portal.Get( xx, yy ) ) {
                        playfield[xx, yy].NavState = LogicCell.NavTileEnum.Portal;
                    } else {
                        playfield[xx, yy].NavState = LogicCell.NavTileEnum.Walkable;
                    }

                    // DEBUG
                    if ( ( false == setHiro ) && ( null != GameStateManager.Get( false ).hiroGO ) ) {
                        // The debug character goes to the first navigable cell in row-major order,
                        // row 0 first, left to right.
                        GameStateManager.Get( false ).hiroGO.transform.localPosition = new Vector3(xx, yy, 0);
                        GameStateManager.Get( false ).hiroGO.gameObject.SetActive( true );
                        setHiro = true;
                    }
                }
                else { 
                    playfield[xx, yy].NavState = LogicCell.NavTileEnum.Empty;
                }
            }
        }

        // Assign all of the Junction positions... (this is all kinds of mangled,
        // so I wouldn't suggest trying to un-mangle this...
        for ( int yy = 0; yy < playfield.GetLength(1); ++yy ) {
            for ( int xx = 0; xx < playfield.GetLength(0); ++xx ) {
                // priLayer is the first direction layer found on this cell, checked in the order
                // up, down, left, right.
                LogicLayer priLayer = null;
                bool spawned = false;
                // Up only ever sets priLayer; it cannot spawn, because it is checked first.
                if ( level.BeltsU_Logic.Get( xx, yy ) ) {
                    priLayer = level.BeltsU_Logic;
                }
                if ( level.BeltsD_Logic.Get( xx, yy ) ) {
                    if ( null != priLayer ) {
                        if ( false == spawned ) {
                            Junction junc = null;
                            // A second direction spawns one junction using both layers; spawned
                            // stops any later direction on the same cell from adding another. A
                            // cell with down and right gets one junction coloured from the right
                            // and down layers.
                            SpawnNewJunction( xx, yy, level.BeltsD_Logic, priLayer, junctionLogicPrefab, junctionLogic.transform, out junc );
                            spawned = true;
                        }
                    } else {
                        priLayer = level.BeltsD_Logic;
                    }
                }
                if ( level.BeltsL_Logic.Get( xx, yy ) ) {
                    if ( null != priLayer ) {
                        if ( false == spawned ) {
                            Junction junc = null;
                            SpawnNewJunction( xx, yy, level.BeltsL_Logic, priLayer, junctionLogicPrefab, junctionLogic.transform, out junc );
                            spawned = true;
                        }
                    } else {
                        priLayer = level.BeltsL_Logic;
                    }
                }
                if ( level.BeltsR_Logic.Get( xx, yy ) ) {
                    // Right is the last check, so spawned is not updated after this spawn.
                    if ( ( null != priLayer ) && ( false == spawned ) ) {
                        Junction junc = null;
                        SpawnNewJunction( xx, yy, level.BeltsR_Logic, priLayer, junctionLogicPrefab, junctionLogic.transform, out junc );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns the logic entities and applies their metadata. Terminals must exist before the
    /// shipping metadata is applied, and junctions from AssignLogicLayer before the junction
    /// metadata. A missing prefab for any type except shunters is logged and that type is skipped.
    /// </summary>
    private void AssignEntityLayers(ref LevelDefinition level) {
        // TERMINAL
        if ( terminalEntityPrefab ) {
            // Each entity is built under its own holder and tagged with the current level name.
            foreach (TerminalEntity entity in level.Logic.Terminal_Logic) {
                BuildLogicEntity( "Terminal", entity, terminalEntityPrefab, currentLevelName, terminalEntities.transform );
            }
        } else {
            Debug.LogError( "A terminalEntityPrefab wasn't defined!  Won't be able to make these in game!" );
        }

        // SPAWN
        if ( spawnEntityPrefab ) {
            // Spawn points are built, then every child of the spawn holder is sent PostInit once
            // all of them exist.
            foreach (SpawnpointEntity entity in level.Logic.Spawn_Logic) {
                BuildLogicEntity( "Spawn", entity, spawnEntityPrefab, currentLevelName, spawnEntities.transform );
            }
            // Push a message that the levels are built!
            spawnEntities.BroadcastMessage( "PostInit" );
        } else {
            Debug.LogError( "A spawnEntityPrefab wasn't defined!  Won't be able to make these in game!" );
        }

        // GATE
        if ( gateEntityPrefab ) {
            foreach (GateStorageEntity entity in level.Logic.GateStorage_Logic) {
                BuildLogicEntity( "GateStorage", entity, gateEntityPrefab, currentLevelName, gateEntities.transform );
            }
        } else {
            Debug.LogError( "A gateEntityPrefab wasn't defined!  Won't be able to make these in game!" );
        }

        // STOCK
        if ( stockEntityPrefab ) {
            foreach (StockStorageEntity entity in level.Logic.StockStorage_Logic) {
                BuildLogicEntity( "StockStorage", entity, stockEntityPrefab, currentLevelName, stockEntities.transform );
            }
        } else {
            Debug.LogError( "A stockEntityPrefab wasn't defined!  Won't be able to make these in game!" );
        }

        // TERMINAL LOGIC
        // We'll need this eventually when we want to build a copy of *this* level from scratch...
        List<Terminal> terms = new List<Terminal>();
        // The list starts with every active Terminal in the scene; each one matched by shipping
        // metadata is removed, and a null return removes nothing.
        terms.AddRange( FindObjectsOfType<Terminal>() );
        foreach ( var entity in level.Logic.Shipping_MetaData ) {
            terms.Remove( UpdateTerminalLogic( entity ) );
        }

        // JUNCTION LOGIC
        // We'll need this eventually when we want to build a copy of *this* level from scratch...
        List<Junction> junctions = new List<Junction>();
        // Every active Junction in the scene is collected the same way; the ones matched by
        // metadata are removed from the list.
        junctions.AddRange( FindObjectsOfType<Junction>() );
        foreach ( var entity in level.Logic.Junction_MetaData ) {
            junctions.Remove( UpdateJunctionLogic( entity ) );
        }
        // For the ones leftover, we can ignore anything that can't be toggled
        // by inactivating their behavior
        foreach ( Junction junction in junctions ) {
            // Each junction left unmatched is active only if its cell can still toggle;
            // SpawnNewJunction clears that flag, so unmatched junctions are turned off unless
            // something else set it again.
            junction.gameObject.SetActive( junction.Cell.canToggleDir );
        }

        // ACTION
        if ( actionEntityPrefab ) {
            // Actions and processors are built after the junction pass, so these entities are not
            // in the junction or terminal lists above.
            foreach (ActionEntity entity in level.Logic.Action_Logic) {
                BuildLogicEntity( "Action", entity, actionEntityPrefab, currentLevelName, actionEntities.transform );
            }
        } else {
            Debug.LogError( "An actionEntityPrefab wasn't defined!  Won't be able to make these in game!" );
        }
        
        // PROCESSOR
        if ( processorEntityPrefab ) {
            foreach (ProcessorEntity entity in level.Logic.Processor_Logic) {
                BuildLogicEntity( "Processor", entity, processorEntityPrefab, currentLevelName, processorEntities.transform );
            }
        } else {
            Debug.LogError( "A processorEntityPrefab wasn't defined!  Won't be able to make these in game!" );
        }
        
        // SHUNTERS
        if ( shunterEntityPrefab ) {
            // Shunters use the ShunterMeta definition name; unlike the other types, a missing
            // prefab is not logged.
            foreach (ShunterMeta entity in level.Logic.Shunter_Metadata) {
                BuildLogicEntity( "ShunterMeta", entity, shunterEntityPrefab, currentLevelName, shunterEntities.transform );
            }
        }
    }
    /// <summary>
    /// Full rebuild: it tears down the old level, loads the new definition, syncs GameStateManager,
    /// builds logic, then entities, then renderables and sign displays, starts the timer and fits
    /// the camera to the result.
    /// </summary>
    public void BuildLevel(string levelToLoad) {
        // Recycling comes first so that pooled objects and cell state from the previous level are
        // free before anything new is spawned.
        RecycleAllLayers();
        // The ticker is stopped before building and restarted through StartGameTimer near the end.
        GameStateManager.GetTicker().Stop();
        // performance was lagging in the editor, so we'll only clear this out
        // when we're in the debug build...
        if(Debug.isDebugBuild) {
            // The placeholder widget mapping is cleared only in debug builds.
            GameStateManager.Get(false).PlaceholderWidgetMapping.Clear(); 
        }

        // Load the level metadata
        currentLevelDef = OgmoLoader.Get().LoadLevel(levelToLoad.Trim());
        // The level ID is the second '/'-separated part of the path, so "a/b/c" gives "b"; a path
        // with no '/' would fail on the index.
        currentLevelName = currentLevelDef.Path.Split('/')[1].Trim();

        // Sync user's gamestate with what level we're about to load...
        GameStateManager.Get(false).LevelID = currentLevelName;
        // Name, time, start speed and trash penalty are copied into the game state before any
        // layer is built, and the registered shippables are cleared so the shipping metadata can
        // register them again.
        GameStateManager.Get(false).LevelName = currentLevelDef.LevelName;
        GameStateManager.Get(false).TimeInSeconds = currentLevelDef.TimeInSeconds;
        GameStateManager.Get(false).StartSpeed = currentLevelDef.StartSpeed;
        GameStateManager.Get(false).TrashPenalty = currentLevelDef.TrashPenalty;
        GameStateManager.Get(false).ResetShippables();

        // Layers in order for games
        AssignLogicLayer(ref currentLevelDef);
        // Entities are built after the logic layer so their cells are initialised and the
        // junctions they configure already exist.
        AssignEntityLayers(ref currentLevelDef);
        // Render tiles come after logic and entities, and their Init binds each tile to a cell
        // that is already configured.
        AssignRenderLayer(ref currentLevelDef);

        // Layers in order for asthetics only
        // NOTE: All of the background elements draw to the main sign layers themselves,
        // so this doesn't have to come in any particular order...
        AssignWidgetDisplays(currentLevelDef.Signs_Frgd);
        // Widget signs are shown only after the sign render layers exist, since they message those
        // renderables.
        AssignWidgetDisplays(currentLevelDef.Signs_Bkgd);

        // Start the timer!
        GameStateManager.Get(false).StartGameTimer(currentLevelDef.TimeInSeconds, currentLevelDef.StartSpeed);

        // Free it up
        currentLevelDef = null;

        // Once we've built the level, we can notify our camera so it can vibe nicely to
        // how big the level ended up in the end.  Since we've already calculated out 
        // "height", we can use that to determine how tall the camera will need to be, but
        // then we have to multiply out by the ratio to determine how low it should be...
        float levelModWidth = currentLevelDims.x + 4;   // This accounts for the width of portals
        // Four extra columns are added for the portals. A 16×12 level gives a half-width of 10, a
        // half-height of 6 and a ratio of 10/6, about 1.67, which is compared with the camera
        // aspect.
        float halfWidth = levelModWidth / 2.0f;
        float levelModHeight = currentLevelDims.y;
        float halfHeight = levelModHeight / 2.0f;
        float levelRatio = halfWidth / halfHeight;
        // A screen narrower than the level ratio grows the orthographic size until the padded
        // width fits. At a 4:3 aspect, 20 / 1.333 = 15, minus 12 is 3, halved is 1.5, giving a
        // size of 7.5.
        if ( Camera.main.aspect < levelRatio ) {
            float diff = halfWidth * 2.0f;
            diff /= Camera.main.aspect;
            diff -= levelModHeight;
            diff /= 2.0f;
            Camera.main.orthographicSize = 6.0f + diff;
        } else {
            // A screen at least as wide as the level keeps the base size of 6, so the height sets
            // the framing.
            Camera.main.orthographicSize = 6.0f;
        }

        // Centres the level within the left 80% of the view. At a 16:9 aspect and size 6, the
        // half-width is 10.67 and 80% of the full width is 17.07, so X = 10.67 − (17.07 − 16) / 2
        // ≈ 10.13. The view's left edge is then at −0.53 and the level's centre, 8, sits in the
        // middle of that 80%.
        float levelModWidthMinusSide = ( Camera.main.aspect * Camera.main.orthographicSize ) - ( ((Camera.main.aspect * Camera.main.orthographicSize ) * 2.0f * 0.8f ) - currentLevelDims.x) / 2.0f;
        Vector2 canvasRectSize = new Vector2(canvasXform.rect.width, canvasXform.rect.height);
        // The side panel is given 20% of the canvas width, matching the 20% of the view left over
        // beside the level.
        float size = ( canvasRectSize.x * 0.2f );

        // Camera X comes from the calculation above, Y from CurrentLevelCenter, and the camera's
        // own Z is kept.
        Camera.main.transform.position = new Vector3(levelModWidthMinusSide, CurrentLevelCenter.y, Camera.main.transform.position.z);
        Camera.main.BroadcastMessage( "InitScreenshake" );
        // InitScreenshake and ResizeSidePanel require a receiver under the camera;
        // RepositionMessage does not.
        Camera.main.BroadcastMessage( "RepositionMessage", SendMessageOptions.DontRequireReceiver );
        Camera.main.BroadcastMessage( "ResizeSidePanel", size );
    }
    #endregion // Level_Builder

    /// <summary>
    /// Scans the rows above src, nearest row first and left to right within each row, for the first
    /// cell in the given nav state. Row 0 is not scanned, and null is returned when nothing
    /// matches.
    /// </summary>
    public LogicCell GetNavWithStateAbove(LogicCell src, LogicCell.NavTileEnum nav) {
        // The loop runs while yy > 0, so a src on row 0 or 1 searches no rows.
        for(int yy = src.Y - 1; yy > 0; --yy) {
            for(int xx = 0; xx < playfield.GetLength(0); ++xx ) {
                if( playfield[ xx, yy ].NavState == nav ) {
                    return playfield[ xx, yy ];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Scans downward from the row below src, left to right within each row, and returns the first
    /// cell in the given nav state. The last row is not scanned, and null is returned when nothing
    /// matches.
    /// </summary>
    public LogicCell GetNavWithStateBelow(LogicCell src, LogicCell.NavTileEnum nav) {
        // The bound is rows − 1, so on the 12-row grid rows src.Y + 1 through 10 are searched.
        for(int yy = src.Y + 1, rows = playfield.GetLength(1); yy < ( rows - 1 ); ++yy ) {
            for(int xx = 0; xx < playfield.GetLength(0); ++xx ) {
                if( playfield[ xx, yy ].NavState == nav ) {
                    return playfield[ xx, yy ];
                }
            }
        }
        return null;
    }
}
