/*
 * Drives replay recording and playback for a level. StartRecording either reseeds Random from a
 * replay that PlayRecording loaded and copies its key lists, or starts a fresh Replay with a new
 * seed. The Record methods feed that recording, and StopRecording ends and saves it. While
 * replaying, Update checks the ticker against the copied key lists and fires the speed events, the
 * end, the cell clicks and the touch markers that are due. Static helpers count and delete the
 * files in SavePath.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

public class ReplayManager : MonoBehaviour
{
	/// <summary>
	/// Set only by StartRecording, and only when no replay is loaded.
	/// </summary>
	private Replay recordedReplay;
	private Replay replaying;

	public Text debugText = null;
	public ReplayIntercept intercept;
	/// <summary>
	/// Copies of the replay's keys, consumed from the front by Update in step with the matching Pop
	/// calls.
	/// </summary>
	public IList<int> clickKeys;
	public IList<float> eventKeys;
	public IList<float> inputKeys;
	[MessageButton("SendReplays", true)]
	[MessageButton("PurgeReplays", true)]
	public Button[] speedButtons = new Button[5];

	public static string SavePath { get { return Application.persistentDataPath + "/Replays/"; } }

	public bool IsRecording() { return (recordedReplay != null); }
	public bool IsReplaying() { return (replaying != null); }
	public void SendReplays() { }
	public void PurgeReplays() { StartCoroutine(PurgeReplaysThread()); }
	/// <summary>
	/// Set to -1 after loading, which holds playback until StartRecording sets it to 0; due checks
	/// compare against the key minus this value.
	/// </summary>
	public float TicksTotalOffset { get; private set; }

	public void FlushReplays()
	{
		if (replaying != null)
		{
			GameStateManager.Log("Unloading replay " + replaying.Filename);
			replaying = null;
		}
		if (IsRecording())
		{
			GameStateManager.Log("Dropping recorded replay " + recordedReplay.Filename);
			recordedReplay = null;
		}
	}

	/// <summary>
	/// Loads the newest replay in SavePath; the next level started plays it back.
	/// </summary>
	protected bool PlayRecording()
	{
		string newest = null;
		if (Directory.Exists(SavePath))
		{
			foreach (string file in Directory.GetFiles(SavePath, "*." + Replay.Extension))
			{
				// Picks the newest *.rep file by last write time; the method returns false when
				// there are none or when LoadReplay returns null.
				if (newest == null || File.GetLastWriteTimeUtc(file) > File.GetLastWriteTimeUtc(newest)) { newest = file; }
			}
		}
		replaying = (newest != null) ? Replay.LoadReplay(newest) : null;
		TicksTotalOffset = -1.0f;
		return IsReplaying();
	}

	#region Recording Functions

	/// <summary>
	/// Seeds the game's randomness when a level starts running: with the replay's seed when one
	/// is loaded, else with a new one kept in a new recording.
	/// </summary>
	public void StartRecording()
	{
		if (IsReplaying())
		{
			UnityEngine.Random.InitState(replaying.GetSeed());
			clickKeys = replaying.GetClickKeys();
			eventKeys = replaying.GetEventKeys();
			inputKeys = replaying.GetInputKeys();
			TicksTotalOffset = 0.0f;
			return;
		}
		// The int overload of Range excludes the maximum. The seed is stored so that playback can
		// pass it to InitState and get the same random sequence.
		int seed = UnityEngine.Random.Range(0, int.MaxValue);
		UnityEngine.Random.InitState(seed);
		recordedReplay = new Replay(GameStateManager.Get(false).LevelID, seed);
	}

	/// <summary>
	/// The level went to its results: the recording ends there with ForceEOG and is saved.
	/// </summary>
	public void StopRecording()
	{
		if (IsRecording())
		{
			// The ForceEOG event marks the point where playback must end the game.
			RecordEvent(Replay.GameEvent.ForceEOG);
			recordedReplay.SaveReplay();
			recordedReplay = null;
		}
		// Playback stops too, so the next level records afresh unless a replay is loaded again.
		replaying = null;
	}

	public void RecordClick(LogicCell cell)
	{
		// Clicks are filed under the integer Ticks, which Update matches against ticker.Ticks.
		if (IsRecording() && GameStateManager.GetTicker() != null) { recordedReplay.AddClick(GameStateManager.GetTicker().Ticks, cell.X, cell.Y); }
	}

	public void RecordEvent(Replay.GameEvent newEvent)
	{
		if (IsRecording() && GameStateManager.GetTicker() != null) { recordedReplay.AddEvent(newEvent); }
	}

	public void RecordTrash()
	{
		if (IsRecording()) { recordedReplay.IncrementTrash(); }
	}

	public void RecordShip(GameStates.IGResults.WidgetRecord record)
	{
		if (!IsRecording()) { return; }
		// A successful ship with a source counts toward that source's quota or surplus; every
		// other record, including one with a null From, counts as a mistake.
		if (record.From != null && record.IsSuccess()) { recordedReplay.IncrementQuota(record.From.idx, record.From.quota); }
		else { recordedReplay.IncrementMistake(); }
	}

	/// <summary>
	/// Kept as a fraction of the screen, as AssignFromReplay reads it back.
	/// </summary>
	public void RecordInput(Vector2 screenPos)
	{
		if (IsRecording()) { recordedReplay.AddInput(new Vector2(screenPos.x / Screen.width, screenPos.y / Screen.height)); }
	}
	#endregion // Recording Functions

	#region Replay Functions

	/// <summary>
	/// Plays back what is due at the ticker's position: speed events and the end, clicks on their
	/// cells, and the touch markers.
	/// </summary>
	private void Update()
	{
		Metronome ticker = GameStateManager.GetTicker();
		if (IsReplaying() && TicksTotalOffset >= 0.0f && ticker != null)
		{
			// Each loop drains every due entry in order, so a long frame catches up: with
			// eventKeys [4.0, 9.5] and a TicksTotal of 5, only 4.0 fires.
			while (eventKeys.Count > 0 && ticker.TicksTotal >= eventKeys[0] - TicksTotalOffset)
			{
				float key = eventKeys[0];
				eventKeys.RemoveAt(0);
				ProcessEvent(replaying.PopEvent(key));
			}
			while (clickKeys.Count > 0 && ticker.Ticks >= clickKeys[0])
			{
				// Each cell of the step gets a TRIGGERED input, as if tapped; cells that are no
				// longer found are skipped.
				foreach (Replay.PlayfieldClick click in replaying.PopClick(clickKeys[0]))
				{
					LogicCell cell = LevelBuilder.Get().GetCell(click.x, click.y);
					if (cell != null) { cell.BroadcastLogicMessage("updateInput", new InputManager.GameInput { state = InputManager.GameInput.eInputState.TRIGGERED }); }
				}
				clickKeys.RemoveAt(0);
			}
			while (inputKeys.Count > 0 && ticker.TicksTotal >= inputKeys[0] - TicksTotalOffset)
			{
				// The key is discarded because PopInput returns the positions in the same order.
				inputKeys.RemoveAt(0);
				Vector2 normPosition = replaying.PopInput();
				if (intercept != null) { intercept.AssignFromReplay(normPosition); }
			}
		}
		if (debugText != null) { PrintDebugText(); }
	}

	private void ProcessEvent(Replay.GameEvent eventRef)
	{
		// Speed events pick buttons 4 down to 0 and invoke them as a press would; unmatched events
		// keep the out-of-range index and do nothing.
		int setTo = speedButtons.Length;	// Intentionally OOB
		switch (eventRef)
		{
			case Replay.GameEvent.SetSemiQuaver:
				setTo = 4;
				break;
			case Replay.GameEvent.SetQuaver:
				setTo = 3;
				break;
			case Replay.GameEvent.SetMinim:
				setTo = 2;
				break;
			case Replay.GameEvent.SetSemiBreve:
				setTo = 1;
				break;
			case Replay.GameEvent.SetHalt:
				setTo = 0;
				break;
			case Replay.GameEvent.ForceEOG:
				// ForceEOG ends the game directly and skips the buttons.
				GameStateManager.Get(false).ForceGameEnd();
				return;
			default:
				break;
		}

		// Do we cool?
		if (setTo < speedButtons.Length && speedButtons[setTo] != null) { speedButtons[setTo].onClick.Invoke(); }
	}
	#endregion

	public static int NumReplays()
	{
		string[] files = new string[0];
		try
		{
			// Counts every file in the folder, whatever its extension; a missing folder counts as
			// 0.
			if (Directory.Exists(SavePath)) { files = Directory.GetFiles(SavePath); }
		}
		catch (Exception ex)
		{
			throw new Exception("Error getting num replays: " + ex.ToString());
		}

		return files.Length;
	}
	public static bool HasReplays() { return (NumReplays() > 0); }

	/// <summary>
	/// Deletes one file per frame and then the folder. A missing folder is treated as empty, and
	/// any other failure throws and stops the coroutine.
	/// </summary>
	protected static IEnumerator PurgeReplaysThread()
	{
		string[] files = new string[0];
		try { files = Directory.GetFiles(SavePath); }
		catch (DirectoryNotFoundException)
		{
			files = new string[0];
		}
		catch (Exception ex)
		{
			throw new Exception("Replays could not be deleted " + ex.ToString());
		}

		for (int i = 0; i < files.Length; i++)
		{
			try { File.Delete(files[i]); }
			catch (Exception ex)
			{
				GameStateManager.LogError("Unable to delete " + files[i] + "; \n" + ex.ToString());
				throw new Exception("Replay could not be deleted " + ex.ToString());
			}
			yield return null;
		}
		if (files.Length > 0)
		{
			Directory.Delete(SavePath, true);
		}
	}

	protected static IEnumerator SendReplaysThread()
	{
		yield break;
	}

	private void PrintDebugText()
	{
		// Debug builds show Ticks against the next click key and TicksTotal against the next event
		// threshold, with -1 when none is left; other builds hide the text once.
		if (Debug.isDebugBuild)
		{
			debugText.text = string.Format("{0} > {1}\n{2:0.00} >= {3:0.00}", GameStateManager.GetTicker().Ticks, ((clickKeys != null && clickKeys.Count > 0) ? clickKeys[0] : -1), GameStateManager.GetTicker().TicksTotal, (((eventKeys != null && eventKeys.Count > 0) && TicksTotalOffset >= 0.0f) ? (eventKeys[0] - TicksTotalOffset) : -1.0f));
		}
		else if (debugText.enabled)
		{
			debugText.enabled = false;
		}
	}
}
