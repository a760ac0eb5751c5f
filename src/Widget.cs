/*
 * Defines a pooled widget carrying a per-instance id, a name, merge rules and possible trash
 * results. Spawning resets its state and derives the name from the game object. HandleMerge and
 * TriggerTrash kill the widget and spawn either a merge result or junk in its place. When clicks
 * can kill widgets, repeated taps disable its motion and toss it off-screen. Kill only sets a
 * flag, and the Update that follows returns the object to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MergeStep
{
	public string MergesWith = string.Empty;
	public string TurnsInto = string.Empty;
	public MergeStep()
	{
		// A default step maps the junk widget to the junk widget.
		MergesWith = GameStates.GameStateManager.GetJunkWidget();
		TurnsInto = GameStates.GameStateManager.GetJunkWidget();
	}
	public MergeStep(string with, string to)
	{
		MergesWith = with;
		TurnsInto = to;
	}
}

public class Widget : PooledMonoBehaviour
{
    public const int INVALID_WIDGET_ID = -1;
	/// <summary>
	/// Static, so every widget draws ids from one shared counter.
	/// </summary>
	public static int GLOBAL_WIDGET_COUNTER = 0;

	[ShowOnly]
    public bool IsShippable;

	[SerializeField]
	protected Conveyable motion;

    [ShowOnly]
    public bool IsJunk;

    [ShowOnly]
    public bool MarkedForDeletion;
    
    [ShowOnly]
    public int WidgetID = INVALID_WIDGET_ID;

    [ShowOnly, SerializeField]
    protected string _widgetName = string.Empty;

    public MergeStep[] Mergables = new MergeStep[0];
    public List<string> TrashesInto = new List<string>();

    [ShowOnly]
    public bool JustSpawned = true;
    public string WidgetName
    {
        get { return _widgetName; }
        set
        {
            _widgetName = value;
            // IsJunk is recomputed only when a game state exists and the name is non-empty.
            // Otherwise it keeps its previous value.
            if (GameStates.GameStateManager.Get(false) != null && !string.IsNullOrEmpty(_widgetName))
            {
                IsJunk = IsTrash(_widgetName);
            }
        }
    }

    public Conveyable Motion
    {
        get
        {
            // Fetched from the same object on first use and cached.
            if (motion == null)
            {
                motion = GetComponent<Conveyable>();
            }
            return motion;
        }
    }

    public bool IsInMotion
    {
        get
        {
            return (Motion != null) && ((Motion.Direction != LogicCell.DirectionEnum.Idle));
        }
    }
    public bool IsFalling {
        // An idle widget counts as falling, as does one moving south.
        get { return (Motion != null) && (Motion.Direction == LogicCell.DirectionEnum.Idle || Motion.Direction == LogicCell.DirectionEnum.South); }
    }

	public string GetTrashesInto(string[] alsoTrashesInto)
	{
		var alsoLen = (alsoTrashesInto == null) ? 0 : alsoTrashesInto.Length;
		// With no trash results on either list, the game's junk widget is used.
		if ((TrashesInto.Count <= 0) && (alsoLen <= 0))
		{
			return GameStates.GameStateManager.Get(false).JunkWidget;
		}

		// The pick is uniform over both lists combined. For example, with 2 own entries and 1
		// extra, Range(0, 3) gives 0 or 1 from the own list and 2 for the extra entry.
		var randIdx = Random.Range(0, alsoLen + TrashesInto.Count);
		if (randIdx < TrashesInto.Count)
		{
			return TrashesInto[randIdx];
		}
		return alsoTrashesInto[randIdx - TrashesInto.Count];
	}

	void Start()
	{
        // TriggerTrash reacts only to objects with this tag.
        gameObject.tag = "Widget";
    }

    public override void OnSpawn()
    {
        // An instance that already holds an id keeps it when it comes out of the pool again.
        if (WidgetID <= INVALID_WIDGET_ID)
        {
			// Near the top of the range the counter restarts at 0, so the next id issued is 1.
			if (GLOBAL_WIDGET_COUNTER + 1 >= 2147483646)
			{
				GLOBAL_WIDGET_COUNTER = INVALID_WIDGET_ID + 1;
			}
            WidgetID = (GLOBAL_WIDGET_COUNTER += 1);
		}
        MarkedForDeletion = false;
        JustSpawned = true;
        IsJunk = false;
        ClickCounter = 0.0f;
		// Unity appends "(Clone)" to instantiated names. Removing it and writing the result back
		// keeps the name used for despawning equal to WidgetName.
		WidgetName = gameObject.name.Replace("(Clone)", string.Empty);
        gameObject.name = WidgetName;
        if (Motion != null)
        {
            Motion.OnWidgetSpawned();
            Motion.enabled = true;
        }
        if (glitterFx != null)
        {
			// Glitter is shown only when the name matches exactly, case included.
			bool isDoughnut = _widgetName.Equals("C0_Doughnut");
			glitterFx.gameObject.SetActive(isDoughnut);
		}
    }

    public override void OnRecycle()
    {
        Motion.OnWidgetRecycled();
    }

    /// <summary>
    /// A name is trash when it is longer than three characters and its third character is 'T'. For
    /// example, any four-character name with 'T' in position 2 qualifies, and a three-character
    /// name never does.
    /// </summary>
    public static bool IsTrash(string contentName) { return (contentName.Length > 3) && (contentName[2] == 'T'); }

    public bool CanMergeWith(string rhsContentName)
    {
        MergeStep outTurnsInto;
        return CanMergeWith(rhsContentName, out outTurnsInto);
    }

    public bool CanMergeWith(string rhsContentName, out MergeStep turnsInto)
    {
        // The first step in array order whose partner matches wins, ignoring case under the
        // current culture.
        foreach (var merge in Mergables)
        {
            if (merge.MergesWith.Equals(rhsContentName, System.StringComparison.CurrentCultureIgnoreCase))
            {
                turnsInto = merge;
                return true;
            }
        }
        turnsInto = null;
        return false;
    }

    public bool ShouldMergeWith(string rhsContentName)
    {
        MergeStep turnsInto;
        if (CanMergeWith(rhsContentName, out turnsInto))
        {
            // A merge is worth doing only when its result is not trash and differs from this
            // widget's own name, compared case-sensitively.
            return ((!IsTrash(turnsInto.TurnsInto)) && (!turnsInto.TurnsInto.Equals(WidgetName)));
        }
        return false;
    }

    public GameObject HandleMerge(string rhsContentName)
    {
        MergeStep turnsInto;
        // Read before the widget is killed, so the result can inherit the blocking.
        var clockBlocked = Motion.IsClockBlocked();
        GameObject resultOfMerge = null;
        if (CanMergeWith(rhsContentName, out turnsInto))
        {
            Kill();
            // A trash result raises the junk event, sets off the shockwave at this cell and
            // reports the new object.
            var outtaHere = IsTrash(turnsInto.TurnsInto);
            if (outtaHere && (GameStates.GameStateManager.Get(false) != null))
            {
                GameStates.GameStateManager.Get(false).TriggerOnJunkMade();
            }
            resultOfMerge = ResourceManager.Get().Spawn(turnsInto.TurnsInto, transform.position);
            if (outtaHere)
            {
                if (LevelBuilder.Get() != null)
                {
                    var mistakeCell = LevelBuilder.Get().GetCellAtPos(transform.position);
                    if (mistakeCell != null)
                    {
                        mistakeCell.TriggerMistakeShockwave();
                    }
                }
                if (GameStates.GameStateManager.Get(false) != null)
                {
                    GameStates.GameStateManager.Get(false).InformHiroOfJunk(resultOfMerge);
                }
            }
        }
        else
        {
            // Junk itself reports the junk made and tells Hiro.
            resultOfMerge = Junk();
        }

        // A result spawned during a clock block stays blocked until the next beat.
        if ((resultOfMerge != null) && clockBlocked)
        {
            var resultWidget = resultOfMerge.GetComponent<Widget>();
            if (resultWidget && resultWidget.Motion)
            {
                resultWidget.Motion.ForceBlockingUntilNextBeat();
            }
        }

        return resultOfMerge;
    }

    public void Kill()
    {
        // Despawning is left to Update, which sees this flag.
        MarkedForDeletion = true;
        Motion.OnKill();
    }

	public GameObject Junk(string[] alsoTrashesInto = null)
	{
		// Position, trash result and blocking state are captured before Kill.
		var currentPosition = transform.position;
		var junkWidget = GetTrashesInto(alsoTrashesInto);
		var clockBlocked = Motion.IsClockBlocked();
		Kill();

		if (GameStates.GameStateManager.Get(false) != null)
		{
			GameStates.GameStateManager.Get(false).TriggerOnJunkMade();
		}

		var newObj = ResourceManager.Get().Spawn(junkWidget, currentPosition);
		// On a failed spawn there is no shockwave or shake. An error is logged unless the game is
		// in preview mode.
		if (newObj != null)
		{
			GameStates.GameStateManager.Get(false).InformHiroOfJunk(newObj);

			if (LevelBuilder.Get() != null)
			{
				var mistakeCell = LevelBuilder.Get().GetCellAtPos(currentPosition);
				if (mistakeCell != null)
				{
					mistakeCell.TriggerMistakeShockwave();
				}
			}

			var newWidget = newObj.GetComponent<Widget>();
			if (newWidget != null)
			{
				newWidget.IsJunk = true;
				if (clockBlocked)
				{
					// Have the new Junk react late, because we don't want
					// the new widget to stop before the clock has a chance
					// to validate everything.
					newWidget.Motion.ForceBlockingUntilNextBeat();
				}
				if (newWidget.badJobFx != null)
				{
					newWidget.badJobFx.Play();
				}
			}
			else
			{
				GameStates.GameStateManager.LogError("Couldn't find Widget attached to new Junk, " + newObj + "!", newObj);
			}
			Screenshake.ShakeMain(Screenshake.ShakeDir.RAND, 0.25f, 0.01f);
		}
		else if ((GameStates.GameStateManager.Get(false) != null) && !GameStates.GameStateManager.Get(false).IsInPreviewMode)
		{
			GameStates.GameStateManager.LogError("[Widget::Junk] - Unable to make junk!");
		}
		return newObj;
	}

    public ParticleSystem thumbsUpFx;
    public ParticleSystem goodJobFx;
    public ParticleSystem badJobFx;
    public ParticleSystem glitterFx;

    private void OnTriggerEnter2D(Collider2D other)
    {
    }

    public void TriggerTrash(GameObject other)
    {
        // Nothing happens when either widget is already marked, is being tossed, or is
        // junction-invulnerable.
        if (MarkedForDeletion || IsBeingTossed()) return;

        if (gameObject.activeSelf && other.activeSelf && other.tag.Equals("Widget"))
        {
            var otherWidget = other.GetComponent<Widget>();
            if (otherWidget.MarkedForDeletion || otherWidget.IsBeingTossed()) return;

            if (Motion.IsJunctionInvul() || otherWidget.Motion.IsJunctionInvul()) return;

            // This widget turns into junk chosen from its own trash list plus the other widget's,
            // and the other widget is removed.
            Junk(otherWidget.TrashesInto.ToArray());
            otherWidget.Kill();
        }
    }

	[ShowOnly, SerializeField]
	protected float ClickCounter;
	public float clicksUntilTossed = 3.0f;
	public float clickCooldownRate = 0.5f;

	[SerializeField, ShowOnly]
	protected Vector3 trajectory = default(Vector3);
	protected Quaternion spinSpeed = default(Quaternion);

	public float dumpThrust = 10.0f;
	public float dumpSpin = 25.0f;
	public Vector3 gravity = new Vector3(0.0f, -9.8f, 0.0f);

	bool IsBeingTossed()
	{
		// In click-kill mode, disabled motion means a toss is in progress.
		return (GameStates.GameStateManager.Get(false) && GameStates.GameStateManager.Get(false).KillWidgetsOnClicks && !Motion.enabled);
	}

    void updateInput(InputManager.GameInput input)
    {
        if (!GameStates.GameStateManager.Get(false))
        {
            return;
        }

        if (!GameStates.GameStateManager.Get(false).KillWidgetsOnClicks)
        {
            return;
        }

        if (IsBeingTossed())
        {
            return;
        }

        if (input.state == InputManager.GameInput.eInputState.TRIGGERED)
        {
            // Each tap adds one. For example, with clicksUntilTossed 3, the first tap jiggles by
            // 1/3/5 + 0.05 ≈ 0.117 and the second by ≈ 0.183, and the third tosses.
            ClickCounter++;
            if (ClickCounter < clicksUntilTossed)
            {
                Motion.SendMessage("JiggleMessage", ((ClickCounter / clicksUntilTossed) / 5.0f + 0.05f));
            }
            else
            {
                // Disabling motion starts the toss and stops further clicks from counting.
                Motion.enabled = false;
                float randAngle = Random.Range(5.0f, 25.0f);
                bool randDir = Random.value > 0.5f;
                // Launches at thrust speed, angled 5 to 25 degrees left or right of up, and spins
                // to the same side.
                trajectory = Quaternion.AngleAxis(randAngle * (randDir ? -1.0f : 1.0f), Vector3.forward) * Vector3.up * dumpThrust;
                spinSpeed = Quaternion.AngleAxis(dumpSpin * (randDir ? -1.0f : 1.0f), Vector3.forward);
            }
        }
    }

    void Update()
    {
        if (IsBeingTossed())
        {
            // The step is applied once per frame without scaling by frame time. Only gravity is
            // scaled.
            transform.position += trajectory;
            transform.localRotation *= spinSpeed;

            // apply gravity:
            if (trajectory.y > (-dumpThrust))
            {
                trajectory += gravity * Time.deltaTime;
            }

            // check if off screen, if so, kill:
            if (transform.position.y < -20)
            {
                MarkedForDeletion = true;
            }
        }
        else
        {
            // Clicks decay at clickCooldownRate per second, so slow tapping may never reach the
            // toss.
            ClickCounter = Mathf.Max(ClickCounter - Time.deltaTime * clickCooldownRate, 0.0f);
        }

        if (MarkedForDeletion)
        {
            // The object is returned to the pool every frame while the flag stays set.
            ResourceManager.Get().Despawn(gameObject.name, this);
        }
    }
}
