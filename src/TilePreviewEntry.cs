/*
 * Builds a 3×3 preview playfield from nine serialized tile pairs and drives it from the game's
 * metronome rather than from Update. Start wires each pair into a shared grid, initializes all of
 * them, registers a beat and spawns a junk widget in preview mode. On beats where Osscilate is
 * true, Click pairs receive a spoofed triggered input, Entry pairs receive the spoof widget under
 * a debug name, and Oops pairs receive it named as the junk widget. OnEnable and OnDisable
 * register and unregister the beat, so a disabled preview stops ticking.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TilePreviewEntry : MonoBehaviour
{
	[Serializable]
	public class TilePreviewPair : LogicCell
	{
		public BaseLogic TileLogic;
		public OgmoRenderable TileRenderable;
		public TileState state;
		public DirectionEnum[] accessibleDirs = { DirectionEnum.North };

		public override void Init()
		{
			// Unregistering and resetting first lets Init run again without keeping state from an
			// earlier Init.
			UnregisterFromCell();
			foreach(var dir in accessibleDirs)
			{
				AddDir(dir);
			}

			if (TileLogic != null)
			{
				TileLogic.Init(this);
			}
			if (TileRenderable != null)
			{
				TileRenderable.Init(this);
			}
			base.Init();
		}

		public void UnregisterFromCell()
		{
			Reset();
			if (TileLogic != null)
			{
				UnregisterLogic(TileLogic);
			}
			if (TileRenderable != null)
			{
				UnregisterRenderable(TileRenderable);
			}
		}

		/// <summary>
		/// Left empty: pairs change only through beat callbacks.
		/// </summary>
		public override void Update()
		{
		}

		/// <summary>
		/// Pairs without logic are skipped on every beat.
		/// </summary>
		public bool IsValid() => (TileLogic != null);
	}

	private Metronome.Beat myBeat;
	public Metronome.Beat MyBeat
	{
		get
		{
			// This creates a beat when none exists yet, including when OnDisable runs before
			// Start.
			if(myBeat == null)
			{
				myBeat = new Metronome.Beat("[" + nameof(TilePreviewEntry) + "::" + gameObject.name + "]");
			}
			return myBeat;
		}
	}

	public TilePreviewPair[] previewPairs = new TilePreviewPair[9];
	protected LogicCell[,] cells = new LogicCell[3, 3];
	private InputManager.GameInput inputSpoof = new InputManager.GameInput();
	private Widget widgetSpoof;

	public enum TileState
	{
		Idle,
		Click,
		Entry,
		Oops
	}

	/// <summary>
	/// Fills an unassigned reference from the children. It logs an error if nothing is found, or a
	/// warning naming the child it used.
	/// </summary>
	void NullGuard<T>(ref T componentHolder) where T : MonoBehaviour
	{
		if (componentHolder == null)
		{
			componentHolder = GetComponentInChildren<T>();
			if (componentHolder == null)
			{
				GameStateManager.LogError("[" + nameof(TilePreviewEntry) + "::Start] - Unable to locate " + typeof(T) + " in children for " + gameObject.name + "!", gameObject);
			}
			else
			{
				Debug.LogWarning("[" + nameof(TilePreviewEntry) + "::Start] - " + typeof(T) + " not pre-assigned for " + gameObject.name + ", using " + componentHolder.gameObject.name + ".", gameObject);
			}
		}
	}

	void Start()
	{
        for (int gridIterY = 0; gridIterY < 3; ++gridIterY)
        {
            for (int gridIterX = 0; gridIterX < 3; ++gridIterX)
            {
                // Pairs are laid out row by row, so previewPairs[5] becomes cell (2,1). Every pair
                // is placed and given coordinates before any Init runs, so each Init sees the full
                // grid. All nine entries must be assigned.
                cells[gridIterX, gridIterY] = previewPairs[gridIterY * 3 + gridIterX];
                previewPairs[gridIterY * 3 + gridIterX].MyPlayfield = cells;
                cells[gridIterX, gridIterY].X = gridIterX;
                cells[gridIterX, gridIterY].Y = gridIterY;
            }
        }

        for (int gridIterY = 0; gridIterY < 3; ++gridIterY)
        {
            for (int gridIterX = 0; gridIterX < 3; ++gridIterX)
            {
                previewPairs[gridIterY * 3 + gridIterX].Init();
	        }
        }
		myBeat = new Metronome.Beat("[" + nameof(TilePreviewEntry) + "::" + gameObject.name + "]");
        myBeat.OnBeat = delegate (Metronome beat)
        {
            OnBeat(beat);
        };
		Metronome hadTicker = GameStateManager.GetTicker();
        if (hadTicker)
        {
			hadTicker.RegisterOnTick(MyBeat);
        }
		inputSpoof.state = InputManager.GameInput.eInputState.TRIGGERED;
		// The junk widget is spawned at an offset of (0.5, -1) from the preview and parented to
		// it, then reused as the spoof widget for Entry and Oops beats.
		GameObject spawnedJunk = ResourceManager.Get().SpawnInPreviewMode(GameStateManager.Get(false).JunkWidget, transform.position + new Vector3(0.5f, -1, 0));
		spawnedJunk.transform.parent = transform;
		widgetSpoof = spawnedJunk.GetComponent<Widget>();
		spawnedJunk.GetComponent<Conveyable>().enabled = false;
    }

    private void OnEnable()
    {
		// On the first enable OnEnable runs before Start and returns here, so Start does the first
		// registration and later re-enables re-register.
		if (myBeat == null) { return; }
        Metronome hadTicker = GameStateManager.GetTicker();
		if (hadTicker)
		{
			hadTicker.RegisterOnTick(MyBeat);
		}
    }

    private void OnDisable()
    {
		Metronome hadTicker = GameStateManager.GetTicker();
		if (hadTicker)
		{
			hadTicker.UnregisterOnTick(MyBeat);
		}
	}
    private void UpdatePairOnBeat(Metronome.Beat beat, TilePreviewPair pair)
	{
		if(pair.IsValid() == false)
		{
			return;
		}

		switch(pair.state)
		{
			case TileState.Click:
				{
					if(beat.Osscilate)
					{
						if (pair != null)
						{
							pair.BroadcastLogicMessage("updateInput", inputSpoof);
						}
						else
						{
							BroadcastMessage("updateInput", inputSpoof);
						}
					}
				}break;
			case TileState.Entry:
				{
					if (beat.Osscilate)
					{
						// The spoof widget is renamed on every beat because Oops beats rename it
						// to the junk widget name.
						widgetSpoof.WidgetName = (myBeat.DebugName + " - Spoof Widget");
						pair.OnWidgetEnter(widgetSpoof);
					}
				}break;
			case TileState.Oops:
				{
					if (beat.Osscilate)
					{
						widgetSpoof.WidgetName = GameStateManager.Get(false).JunkWidget;
						pair.OnWidgetEnter(widgetSpoof);
					}
				}break;
		}
	}

	private void OnBeat(Metronome beat)
	{
		foreach(var pair in previewPairs)
		{
			// Every pair receives this entry's own beat, not the metronome passed in.
			UpdatePairOnBeat(myBeat, pair);
        }
	}

    void Update()
    {

    }
}
