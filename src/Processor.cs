/*
 * Runs a grid-cell machine that a player taps on or off, and that transforms the widget passing
 * through its cell using whatever its parent logic supplies. AssignParentCell finds the parent as
 * the first IWidgetWatcher in the cell above, the same cell or the cell below. From an ActionLogic
 * parent it picks a particle effect and tint. OnWidgetEnter starts the Merge coroutine, which
 * blocks the cell for a number of beats, draws a progress mesh and calls the widget's HandleMerge.
 * It then consumes from the parent and plays good or bad feedback. Toggle callbacks keep the
 * cell's renderable frames in step with isEnabled and Interactable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Processor : BaseLogic, IWidgetWatcher {
    /// <summary>
    /// Toggle listeners receive the current isEnabled value each time enabled or interactable state
    /// changes, and once more on registration.
    /// </summary>
    public delegate void OnToggleCB(bool enabled);
    private List<OnToggleCB> OnToggle = new List<OnToggleCB>();

    private IWidgetWatcher parentStorage;

    /// <summary>
    /// Setting the same value is a no-op, so listeners fire only on a real change.
    /// </summary>
    public override bool IsEnabled {
        set {
            if (isEnabled != value) {
                base.IsEnabled = value;
                CallOnToggleCallbacks();
            }
        }
    }

    /// <summary>
    /// Once AssignActor has set an actor, the getter reports that actor's interactable flag instead
    /// of this object's own. The setter still writes to this object only.
    /// </summary>
    public override bool Interactable {
        get {
            if (null != actor) {
                return actor.interactable;
            }
            return base.Interactable;
        } set {
            if (interactable != value) {
                base.Interactable = value;
                CallOnToggleCallbacks();
            }
        }
    }

    public float duration = 1.0f;

    [SerializeField]
    private AudioClip stampSound;
    [SerializeField]
    private AudioClip tapSound;
    [SerializeField]
    private AudioSource source;

    /// <summary>
    /// Set only through AssignActor and cleared at the start of the two-argument Init; while
    /// non-null it drives the Interactable getter.
    /// </summary>
    protected Processor actor;

    public enum ProcessorEffects {
        Stamp,
        Spray,
        Pour,
        Cook,
        Cool
    }
    /// <summary>
    /// Chosen in AssignParentCell from the parent's action string. Merge uses it to decide which
    /// emitters to play and whether the stamp progress mesh is drawn.
    /// </summary>
    protected ProcessorEffects effectToUse;
    /// <summary>
    /// When true, Merge performs exactly one HandleMerge per pass instead of repeating while the
    /// widget still accepts the parent's content.
    /// </summary>
    public bool mergeOneAtATime;

    protected Text DEBUG_Text;

    /// <summary>
    /// Stops whatever is playing before swapping the clip, so a rapid second call restarts the
    /// sound rather than overlapping it. Nothing plays unless the game is in pre-game or running
    /// state and this component is active.
    /// </summary>
    private void PlaySound(AudioClip clip, float pitch = 1.0f) {
        if (null != source && null != GameStateManager.Get() && null != clip && isActiveAndEnabled) {
            if (GameStateManager.IsInPreGame() || GameStateManager.IsInGameRunning()) {
                source.Stop();
                source.clip = clip;
                source.volume = GameStateManager.GetGlobalSfxVolume();
                source.pitch = pitch;
                source.Play();
            }
        }
    }

    /// <summary>
    /// Delegates compare by target and method, so registering the same method of the same instance
    /// twice is ignored. Init and OnEnable rely on this when both register UpdateRendOnToggle. A
    /// new listener is called immediately so it starts from the current state.
    /// </summary>
    public void RegisterOnToggle(OnToggleCB cb) {
        if (!OnToggle.Contains(cb)) {
            OnToggle.Add(cb);
            cb(isEnabled);
        }
    }

    public void UnregisterOnToggle(OnToggleCB cb) {
        OnToggle.Remove(cb);
    }

    public void CallOnToggleCallbacks() {
        foreach (OnToggleCB cb in OnToggle) {
            cb(isEnabled);
        }
    }






    [SerializeField]
    [ShowOnly]
    private Widget activeWidget;

    [SerializeField]
    private ParticleSystem stampEmitter;
    [SerializeField]
    private ParticleSystem gateEmitter;
    [SerializeField]
    private ParticleSystem[] pourEmitters = new ParticleSystem[0];
    [SerializeField]
    private ParticleSystem sprayEmitter;

    public SpeechRenderable speechBubble;

    private void DisplaySpeechBubble(bool isGood) {
        if (speechBubble == null) {
            return;
        }
        speechBubble.ShowValidatorBubble(isGood);
    }

    public bool isMerging;

    /// <summary>
    /// Returns the first logic on the neighbouring cell that implements IWidgetWatcher, in list
    /// order. Returns null when there is no neighbour, when no logic qualifies, or when the lookup
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    protected IWidgetWatcher GetNeighbourhoodWatcher(LogicCell cell, LogicCell.DirectionEnum dir) {
        try {
            LogicCell target = cell.GetNeighbour(dir);
            if (target == null) {
                GameStateManager.LogError("[Processor::GetNeighbourhoodWatcher] (" + ToString() + ") unable to find neighbour in the " + dir.ToString() + " direction!");
                return null;
            }

            foreach (BaseLogic bl in target.logics) {
                IWidgetWatcher watcher = bl as IWidgetWatcher;
                if (watcher != null) {
                    return watcher;
                }
            }
            Debug.LogError("[Processor(" + ToString() + ")::GetNeighbourhoodWatcher] Could not find WidgetWatcher for LogicCell (" + target.X + ", " + target.Y + ")", gameObject);
        }
        catch (System.ArgumentOutOfRangeException) {
            UnityEngine.Debug.LogError("[Processor::GetNeighbourhoodWatcher] - Unable to get watcher north of (" + cell.X + ", " + cell.Y + ")");
        }
        return null;
    }

    // A separate function for checking for action colors so that things
    // which do not use action colors can still check for empty items
    // (notably: chuteloaders).
    public bool HasActionColor() {
        // Only an exact ActionLogic type counts; subclasses fall through to false. The accepted
        // actions are Spray, Vanilla, Chocolate, Cook and Cool, compared case-insensitively. Pour
        // and Glitter parents therefore report no action color.
        if (parentStorage.Logic.GetType() == typeof(ActionLogic)) {
            ActionLogic actionParent = (ActionLogic)parentStorage.Logic;
            if (actionParent != null) {
                string s = actionParent.action;
                return s.Equals("Spray", System.StringComparison.OrdinalIgnoreCase) || s.Equals("Vanilla", System.StringComparison.OrdinalIgnoreCase) ||
                       s.Equals("Chocolate", System.StringComparison.OrdinalIgnoreCase) || s.Equals("Cook", System.StringComparison.OrdinalIgnoreCase) ||
                       s.Equals("Cool", System.StringComparison.OrdinalIgnoreCase);
            }
        }
        return false;
    }

    /// <summary>
    /// Yields three outcomes: the parent's effectColor for the actions HasActionColor accepts,
    /// Color.clear for any other ActionLogic, and Color.white when the parent is not an
    /// ActionLogic.
    /// </summary>
    public Color GetActionColor() {
        if (parentStorage.Logic.GetType() == typeof(ActionLogic)) {
            ActionLogic actionParent = (ActionLogic)parentStorage.Logic;
            if (HasActionColor()) {
                return actionParent.effectColor;
            }
            return Color.clear;
        }
        return Color.white;
    }

    /// <summary>
    /// Each ParentedToEnum value maps to a direction: UseAbove looks North, UseSame looks at the
    /// cell itself (Idle) and UseBelow looks South. An unrecognised value leaves parentStorage as
    /// it was.
    /// </summary>
    public void AssignParentCell(LogicCell _cell, ProcessorEntity.ParentedToEnum _parentedTo) {
        bool isAboveAction = false;
        switch (_parentedTo) {
            case ProcessorEntity.ParentedToEnum.UseAbove:
                parentStorage = GetNeighbourhoodWatcher(_cell, LogicCell.DirectionEnum.North);
                // Pointing the parent's input shunter at this transform means taps on the action
                // cell above are delivered to this processor; only the UseAbove case does this.
                var shunter = parentStorage.Logic.gameObject.GetComponent<UpdateInputShunter>();
                if (parentStorage.Logic.GetType() == typeof(ActionLogic)) {
                    shunter.target = transform;
                    isAboveAction = true;
                }
                break;
            case ProcessorEntity.ParentedToEnum.UseSame:
                parentStorage = GetNeighbourhoodWatcher(_cell, LogicCell.DirectionEnum.Idle);
                break;
            case ProcessorEntity.ParentedToEnum.UseBelow:
                parentStorage = GetNeighbourhoodWatcher(_cell, LogicCell.DirectionEnum.South);
                break;
            default:
                break;
        }

        if (parentStorage.Logic.GetType() == typeof(ActionLogic)) {
            // Tells every logic on the parent's cell that this object is the actor, so the action
            // cell can refer back to it.
            parentStorage.Logic.Cell.BroadcastLogicMessage("AssignActor", this);
        }

        // Stamp is the default, so a parent that is not an ActionLogic, or one with an unlisted
        // action, keeps the stamp effect. The final else tints the stamp emitter with the action's
        // effectColor.
        effectToUse = ProcessorEffects.Stamp;
        if (parentStorage.Logic.GetType() == typeof(ActionLogic)) {
            // Collision on the action parent is switched on only when it sits above this processor
            // (UseAbove); same-cell or below parents get false.
            parentStorage.Logic.SendMessage("SetCollisionActive", isAboveAction);
            ActionLogic actionParent = (ActionLogic)parentStorage.Logic;
            if (actionParent.action.Equals("Pour", System.StringComparison.OrdinalIgnoreCase)) {
                effectToUse = ProcessorEffects.Pour;
                foreach (ParticleSystem pourEmitter in pourEmitters) {
                    ParticleSystemRenderer psr = pourEmitter.GetComponent<ParticleSystemRenderer>();
                    psr.material.color = actionParent.effectColor;
                }
            }
            else if (actionParent.action.Equals("Spray", System.StringComparison.OrdinalIgnoreCase) || actionParent.action.Equals("Glitter", System.StringComparison.OrdinalIgnoreCase) || actionParent.action.Equals("Vanilla", System.StringComparison.OrdinalIgnoreCase) || actionParent.action.Equals("Chocolate", System.StringComparison.OrdinalIgnoreCase)) {
                ParticleSystemRenderer psr = sprayEmitter.GetComponent<ParticleSystemRenderer>();
                psr.material.color = actionParent.effectColor;

                GlitterParticleSystem glitter = sprayEmitter.GetComponent<GlitterParticleSystem>();
                if (glitter) {
                    // One spray emitter serves Spray, Glitter, Vanilla and Chocolate; the glitter
                    // component is switched on only for Glitter.
                    glitter.enabled = actionParent.action.Equals("Glitter", System.StringComparison.OrdinalIgnoreCase);
                }

                effectToUse = ProcessorEffects.Spray;
            } else if (actionParent.action.Equals("Cook", System.StringComparison.OrdinalIgnoreCase)) {
                effectToUse = ProcessorEffects.Cook;
            } else if (actionParent.action.Equals("Cool", System.StringComparison.OrdinalIgnoreCase)) {
                effectToUse = ProcessorEffects.Cool;
            }
            else {
                ParticleSystemRenderer psr = stampEmitter.GetComponent<ParticleSystemRenderer>();
                psr.material.color = actionParent.effectColor;
            }
        }

        // Goes through the property, so toggle listeners fire if the processor was disabled. The
        // progress meshes are then reset to empty.
        IsEnabled = true;

        DEBUG_DrawProcessorProgress(0.0f);
        DrawProcessorProgress(0.0f);


        if (speechBubble != null)
            speechBubble.TryToInit(_cell);
    }

    public bool HasActionParentAbove() {
        // True only when all three logic references exist and the parent sits on a different row.
        // It also compares parentStorage's own runtime type to ActionLogic. updateInput uses it to
        // decide whether the parent cell also receives the tap or tink tween.
        return parentStorage != null && parentStorage.Logic != null && Logic != null && parentStorage.Logic.Cell.Y != Logic.Cell.Y && parentStorage.GetType() == typeof(ActionLogic);
    }

    /// <summary>
    /// Order matters: the actor is cleared before parenting, emitters are stopped so no leftover
    /// particles show, and the base Init runs last. Running the base Init last is what registers
    /// the toggle renderer callback.
    /// </summary>
    public void Init(LogicCell _cell, ProcessorEntity.ParentedToEnum _parentedTo) {
        actor = null;
        AssignParentCell(_cell, _parentedTo);

        foreach (ParticleSystem p in pourEmitters) {
            p.Stop();
        }
        if (null != stampEmitter) {
            stampEmitter.Stop();
        }
        if (null != sprayEmitter) {
            sprayEmitter.Stop();
        }
        Init(_cell);
    }

    public void AssignActor(Processor _actor) {
        actor = _actor;
    }

    /// <summary>
    /// The toggle renderer is registered only when the base Init produced a cell, and registering
    /// immediately pushes the current frame offset. The renderables on the cell are then told which
    /// logic drives them.
    /// </summary>
    public override void Init(LogicCell _cell) {
        base.Init(_cell);
        if (cell != null) {
            RegisterOnToggle(UpdateRendOnToggle);
        }
        _cell.BroadcastRenderableMessage("AssignProcLogic", this);
    }

    /// <summary>
    /// Encodes state as a frame offset: +1 when disabled, +2 when not interactable. Enabled and
    /// interactable gives 0, disabled only gives 1, non-interactable only gives 2, and both gives
    /// 3. A parent on another row gets the same offset.
    /// </summary>
    void UpdateRendOnToggle (bool _enabled) {
        int offset = (_enabled ? 0 : 1) + (Interactable ? 0 : 2);
        cell.BroadcastRenderableMessage("SetAllFramesMessage", offset);
        if (parentStorage != null && parentStorage.Logic.GetType() == typeof(ActionLogic) && parentStorage.Logic.Cell.Y != Logic.Cell.Y) {
            parentStorage.Logic.Cell.BroadcastRenderableMessage("SetAllFramesMessage", offset);
        }
    }

    /// <summary>
    /// Re-registers the renderer only if Init already assigned a cell; duplicate registration is
    /// ignored.
    /// </summary>
    public void OnEnable() {
        if (cell != null) {
            RegisterOnToggle(UpdateRendOnToggle);
        }

        if (null != sprayEmitter) {
            sprayEmitter.Stop();
        }
        foreach (ParticleSystem p in pourEmitters) {
            p.Stop();
        }

        GameStateManager.RegisterOnGameStateChangeCallback(OnGameStateChanged);
    }

    /// <summary>
    /// Dropping parentStorage means CanMerge and Consume do nothing until AssignParentCell runs
    /// again.
    /// </summary>
    public override void OnDisable()  {
        GameStateManager.UnregisterOnGameStateChangeCallback(OnGameStateChanged);
        UnregisterOnToggle(UpdateRendOnToggle);
        this.parentStorage = null;
        base.OnDisable();
    }

    public override void Update() {
        base.Update();
    }

    // When tapped, toggle ON/OFF.
    public override void updateInput(InputManager.GameInput input) {
        if (input.state == InputManager.GameInput.eInputState.TRIGGERED) {
            if (Interactable) {
                // Writes the backing field directly, bypassing the property's change check, so
                // listeners are invoked by hand two lines later. Turning on plays the tap at pitch
                // 1.2, turning off at 1.0.
                isEnabled = !isEnabled;
                PlaySound(tapSound, isEnabled ? 1.2f : 1.0f);
                CallOnToggleCallbacks();
                Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.Tap);
                if(HasActionParentAbove()) {
                    parentStorage.Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.Tap);
                }
            }
            else {
                Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.Tink);
                if(HasActionParentAbove()) {
                    parentStorage.Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.Tink);
                }
            }
        }
        base.updateInput(input);
    }

    public void OnWidgetEnter(Widget widget) {
        // A widget with the same WidgetID as the current one is ignored, so repeated enter events
        // do not start a second merge.
        if (activeWidget != null && activeWidget.WidgetID == widget.WidgetID) {
            return;
        }

        activeWidget = widget;
        Conveyable conv = activeWidget.GetComponent<Conveyable>();

        // Outside preview mode a merge starts only when this processor can merge and the cell is
        // not blocking. The widget must also have a Conveyable moving East or West. Preview mode
        // bypasses these checks but still requires that no merge is running.
        bool conveyableCheck = conv != null && !cell.IsBlocking && (conv.Direction == LogicCell.DirectionEnum.East || conv.Direction == LogicCell.DirectionEnum.West);
        if ((CanMerge() && conveyableCheck) || ((GameStateManager.Get().IsInPreviewMode) && !isMerging)) {
            isMerging = true;
            // The parent's content name is read once here and passed in, so every repeat inside
            // this merge uses the same right-hand name.
            StartCoroutine(Merge(parentStorage.GetContentName()));
        }
    }

    public string GetContentName() {
        return (activeWidget != null) ? activeWidget.WidgetName : string.Empty;
    }

    public void ClearWidget(Widget widget) {
        // Only clears when the given widget is the one being held, so a stale clear for another
        // widget is harmless.
        if (activeWidget && widget.WidgetID == activeWidget.WidgetID) {
            activeWidget = null;
        }
    }

    public bool CanMerge() {
        return isEnabled && parentStorage != null && parentStorage.CanMerge();
    }

    public void Consume() {
        if (parentStorage != null) {
            parentStorage.Consume();
        }
    }

    public void BlockCellsOnPostTick(int totalBeats) {
        // Zero or negative beat counts leave the cell unblocked.
        if (totalBeats > 0) {
            cell.BlockForBeats(totalBeats, cell.Direction);
        }
    }
    public void IncCellBlocker(int beats) {
        cell.IncBlockForBeats(beats);
    }

    /// <summary>
    /// Runs in three stages against the cell's block timer. First it waits until the normalized
    /// block time reaches 0.5, filling the progress bar. It then merges, repeating if allowed.
    /// Finally it waits out the second half while draining the bar and stopping emitters. isMerging
    /// is reset on every exit path shown.
    /// </summary>
    public IEnumerator Merge(string rhsWidgetName) {
        if (!GameStateManager.Get().IsInPreviewMode) {
            if (activeWidget == null) {
                isMerging = false;
                yield break;
            }
            if (activeWidget.JustSpawned) {
                isMerging = false;
                yield break;
            }
        }
        if (cell.IsBlocking) {
            isMerging = false;
            yield break;
        }

        // Example: duration 1.0 gives totalBeats 2 and truncDuration 1.0. BlockCellsOnPostTick(2)
        // then blocks the cell for two beats. A duration that rounds to 0 skips both wait loops
        // and merges immediately.
        int totalBeats = Mathf.RoundToInt(duration) * 2;
        float truncDuration = (float)totalBeats / 2;
        bool showStamper = true;

        // Play the VFX
        if (effectToUse == ProcessorEffects.Spray) {
            if (sprayEmitter != null) {
                sprayEmitter.Play();
                showStamper = false;
            }
        }
        else if(effectToUse == ProcessorEffects.Pour) {
            foreach (ParticleSystem p in pourEmitters) {
                p.Play();
                showStamper = false;
            }
        }
        
        if (totalBeats > 0) {
            BlockCellsOnPostTick(Mathf.RoundToInt(duration * 2.0f));
            while (cell.GetBlockDirTimeNormalized() >= 0.0f && cell.GetBlockDirTimeNormalized() < 0.5f) {
                if(truncDuration > 0f) {
                    // The first half of the block time maps to a full bar: a normalized time of
                    // 0.25 draws 0.5, and 0.5 would draw 1.0.
                    DEBUG_DrawProcessorProgress(Mathf.Clamp01(cell.GetBlockDirTimeNormalized()) * 2);
                    if(showStamper) {
                        DrawProcessorProgress(Mathf.Clamp01(cell.GetBlockDirTimeNormalized()) * 2);
                    }
                }
                yield return null;
            }
        }

        DEBUG_DrawProcessorProgress(1.0f);
        if(showStamper) {
            DrawProcessorProgress(1.0f);
        }
        
        // Perform the merge
        if (CanMerge()) {

            if (activeWidget == null) {
                GameStateManager.LogWarning("Processor is missing a widget to process!  Just turning off the effects.");
            }
            else {
                bool onRepeat = false;
                GameObject newWidgetGO = null;
                
                // Each pass after the first adds one beat to the cell's block and waits until
                // IsBlockingOnRepeat clears. The pass then replaces activeWidget with the merged
                // result and consumes one unit from the parent.
                do {

                    if(onRepeat) {
                        IncCellBlocker(1);
                        while(Cell.IsBlockingOnRepeat()) {
                            yield return 0;
                        }
                    }
                    
                    newWidgetGO = activeWidget.HandleMerge(rhsWidgetName);
                    activeWidget = newWidgetGO.GetComponent<Widget>();

                    Consume();

                    
                    // A non-junk result triggers good-work feedback: a vertical shake, optional
                    // thumbs-up and good-job effects, and stamp or gate particles for Stamp. A
                    // junk result gets a horizontal shake, a mistake shockwave and the bad-job
                    // effect.
                    if (!activeWidget.IsJunk) { // Good thing!
                        DisplaySpeechBubble(true);
                        GameStateManager.Get().TriggerOnGoodWork();
                        Screenshake.ShakeMain(Screenshake.ShakeDir.VERT, 0.1f, 0.01f);
                        if (activeWidget.IsShippable && activeWidget.thumbsUpFx != null) {
                            activeWidget.thumbsUpFx.Play();
                        }
                        if (effectToUse == ProcessorEffects.Cook || effectToUse == ProcessorEffects.Cool) {
                            if (activeWidget.goodJobFx != null) {
                                activeWidget.goodJobFx.Play();
                            }
                        }

                        // Play the VFX.
                        if(effectToUse == ProcessorEffects.Stamp) {
                            if (stampEmitter != null) {
                                stampEmitter.Play();
                            }
                            if (gateEmitter != null && parentStorage.Logic.GetType() == typeof(GateStorage)) {
                                gateEmitter.Play();
                            }
                        }
                    }
                    else { // Bad thing!
                        DisplaySpeechBubble(false);
                        Screenshake.ShakeMain(Screenshake.ShakeDir.HORIZ, 0.2f, 0.02f);
                        Cell.TriggerMistakeShockwave(5.0f);
                        if (activeWidget.badJobFx != null) {
                            activeWidget.badJobFx.Play();
                        }
                    }
                    // Junk results play the stamp sound at half pitch.
                    PlaySound(stampSound, activeWidget.IsJunk ? 0.5f : 1.0f);

                    onRepeat = true;
                } while (!mergeOneAtATime && activeWidget.ShouldMergeWith(rhsWidgetName) && (parentStorage != null && parentStorage.CanMerge()));

                // Re-announces the final merged widget to the cell so the cell's other watchers
                // see the result.
                cell.OnWidgetEnter(activeWidget);
            }
        }
        if (totalBeats > 0) {
            bool haveTriedToStopEmitters = false;
            while (cell.GetRemainingBlockDirTimeNormalized() >= 0.5f && cell.GetBlockDirTimeNormalized() < 1.0f) {
                if(truncDuration > 0f) {
                    // Drains the bar over the second half: a remaining-time value of 0.75 draws 1
                    // - (0.25 * 2) = 0.5.
                    DEBUG_DrawProcessorProgress(1.0f - Mathf.Clamp01((cell.GetRemainingBlockDirTimeNormalized() - 0.5f) * 2.0f));
                    if(showStamper) {
                        DrawProcessorProgress(1.0f - Mathf.Clamp01((cell.GetRemainingBlockDirTimeNormalized() - 0.5f) * 2.0f));
                    }
                }

                // The emitters are stopped only once, the first frame the remaining-time value
                // reaches 0.9.
                if (cell.GetRemainingBlockDirTimeNormalized() >= 0.9f && !haveTriedToStopEmitters) {
                    // Stop the VFX, sunsetting.
                    if (effectToUse == ProcessorEffects.Spray) {
                        if (sprayEmitter != null) {
                            sprayEmitter.Stop();
                        }
                    }
                    else if(effectToUse == ProcessorEffects.Pour) {
                        foreach (ParticleSystem p in pourEmitters) {
                            p.Stop();
                        }
                    }
                    
                    haveTriedToStopEmitters = true;
                }
                
                yield return null;
            }

            if (!haveTriedToStopEmitters) { // Just in case the animation was terminated, we always make sure we've attempted to stop the emitters.

                if (effectToUse == ProcessorEffects.Spray) {
                    if (sprayEmitter != null) {
                        sprayEmitter.Stop();
                    }
                }
                else if(effectToUse == ProcessorEffects.Pour) {
                    foreach (ParticleSystem p in pourEmitters) {
                        p.Stop();
                    }
                }
            }
        }

        DEBUG_DrawProcessorProgress(0.0f);
        DrawProcessorProgress(0.0f);
        isMerging = false;
    }

    /// <summary>
    /// Satisfies IWidgetWatcher by exposing this processor as its own logic.
    /// </summary>
    public BaseLogic Logic {
        get {
            return this;
        }
    }

    public void OnGameStateChanged() {
        // The progress mesh is shown only while GameStateManager reports the game state.
        if (null != ProcessMeshRenderer) {
            ProcessMeshRenderer.enabled = GameStateManager.IsInGameState();
        }
    }

    // Debug Rendering
    public MeshFilter processMeshFilter;
    protected MeshRenderer processMeshRenderer;
    public Transform spritePosition;
    public float processMeshHalfWidth = 0.35f;
    /// <summary>
    /// Lazily fetches the MeshRenderer beside processMeshFilter on first access and caches it.
    /// </summary>
    protected MeshRenderer ProcessMeshRenderer {
        get {
            if (null == processMeshRenderer && null != processMeshFilter) {
                processMeshRenderer = processMeshFilter.GetComponent<MeshRenderer>();
            }
            return processMeshRenderer;
        }
        set { processMeshRenderer = value; }
    }

    /// <summary>
    /// Builds the four-vertex progress quad once, two triangles (0,2,1 and 2,0,3) with full 0..1
    /// UVs. DrawProcessorProgress later overwrites only the vertex positions. Without a mesh filter
    /// a warning is logged and no mesh is built.
    /// </summary>
    public void Start() {
        if (null == processMeshFilter) {
            Debug.LogWarning(name + " - missing indicator mesh!  Won't be able to show count.", gameObject);
            return;
        }

        if (null != processMeshFilter.mesh) {
            processMeshFilter.mesh.Clear();
        } else {
            processMeshFilter.mesh = new Mesh();
        }

        Vector3[] newVertices = new Vector3[4];
        Vector2[] newUV = new Vector2[4];
        Vector3[] newNormals = new Vector3[4];
        int[] newTriangles = new int[6];

        newVertices[0] = new Vector3(Mathf.Clamp01(0.5f - processMeshHalfWidth), 0.0f, 0.0f);
        newUV[0] = new Vector2(0.0f, 0.0f);
        newNormals[0] = new Vector3(0.0f, 0.0f, -1.0f);

        newVertices[1] = new Vector3(Mathf.Clamp01(0.5f + processMeshHalfWidth), 0.0f, 0.0f);
        newUV[1] = new Vector2(1.0f, 0.0f);
        newNormals[1] = new Vector3(0.0f, 0.0f, -1.0f);

        newVertices[2] = new Vector3(Mathf.Clamp01(0.5f + processMeshHalfWidth), 0.0f, 0.0f);
        newUV[2] = new Vector2(1.0f, 1.0f);
        newNormals[2] = new Vector3(0.0f, 0.0f, -1.0f);

        newVertices[3] = new Vector3(Mathf.Clamp01(0.5f - processMeshHalfWidth), 0.0f, 0.0f);
        newUV[3] = new Vector2(0.0f, 1.0f);
        newNormals[3] = new Vector3(0.0f, 0.0f, -1.0f);

        newTriangles[0] = 0;
        newTriangles[1] = 2;
        newTriangles[2] = 1;
        newTriangles[3] = 2;
        newTriangles[4] = 0;
        newTriangles[5] = 3;

        processMeshFilter.mesh.vertices = newVertices;
        processMeshFilter.mesh.uv = newUV;
        processMeshFilter.mesh.triangles = newTriangles;
        processMeshFilter.mesh.normals = newNormals;
    }

    /// <summary>
    /// Draws a bar whose x span is 0.5 ± processMeshHalfWidth clamped to 0..1. With 0.35 that is
    /// 0.15 to 0.85. The bar hangs down from y 0 to y -t.
    /// </summary>
    private void DrawProcessorProgress(float t) {
        if (null == processMeshFilter) {
            return;
        }

        Vector3[] newVertices = new Vector3[4];

        // Since the shader is set to anchor the bottom single pixel row of the mask
        // to the bottom of the Spritebatch, we need to scale against the whole mask height,
        // not just the 'white' portion.
        newVertices[0] = new Vector3(Mathf.Clamp01(0.5f - processMeshHalfWidth), -Mathf.Clamp01(t));
        newVertices[1] = new Vector3(Mathf.Clamp01(0.5f + processMeshHalfWidth), -Mathf.Clamp01(t));
        newVertices[2] = new Vector3(Mathf.Clamp01(0.5f + processMeshHalfWidth), 0.0f);
        newVertices[3] = new Vector3(Mathf.Clamp01(0.5f - processMeshHalfWidth), 0.0f);

        processMeshFilter.mesh.vertices = newVertices;

        // The texture scale is 1/t vertically, so t = 0.5 gives a scale of 2; it is skipped when t
        // is about zero to avoid dividing by zero.
        if (!Mathf.Approximately(t, 0.0f)) {
            ProcessMeshRenderer.material.mainTextureScale = new Vector2(1.0f, 1.0f / t);
        }
    }

    /// <summary>
    /// Outlines a world-space rectangle that slides down by t, only in development builds. The
    /// loop's i % 4 closes the last edge back to the first vertex, and the random brightness makes
    /// it flicker.
    /// </summary>
    protected void DEBUG_DrawProcessorProgress(float t) {
        if (!Debug.isDebugBuild) {
            return;
        }

        Vector3[] newVertices = new Vector3[4];
        newVertices[0] = transform.localToWorldMatrix.MultiplyPoint(new Vector3(0.25f, 1.0f - Mathf.Clamp01(t)));
        newVertices[1] = transform.localToWorldMatrix.MultiplyPoint(new Vector3(0.75f, 1.0f - Mathf.Clamp01(t)));
        newVertices[2] = transform.localToWorldMatrix.MultiplyPoint(new Vector3(0.75f, 0.0f - Mathf.Clamp01(t)));
        newVertices[3] = transform.localToWorldMatrix.MultiplyPoint(new Vector3(0.25f, 0.0f - Mathf.Clamp01(t)));

        for (int i = 1; i <= 4; ++i) {
            Debug.DrawLine(newVertices[i - 1], newVertices[i % 4], Color.red * Random.Range(0.75f, 1.0f));
        }
    }

} // end class
