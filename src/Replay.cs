/*
 * Records one play session and reads it back. During play, AddClick logs playfield clicks by
 * integer step, AddEvent logs game events by the ticker's total, and AddInput logs pointer
 * positions the same way. The Increment methods tally shipments, trash and mistakes, all in one
 * ReplayData. SaveReplay writes that object with BinaryFormatter under ReplayManager.SavePath, and
 * LoadReplay reads it back through a binder that refuses types outside Replay and the generic
 * collections. For playback, the key getters hand out copies and the Pop methods remove entries
 * one at a time, so a caller walks both in the same order.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class Replay
{
	public const string Extension = "rep";

	/// <summary>
	/// Recording constructor: the seed is kept so playback can reseed with it, and the file name
	/// comes from the clock and the level.
	/// </summary>
	public Replay(string levelName, int seed)
	{
		data.initRandomSeed = seed;
		Filename = GetReplayName(levelName);
		// Track elapsed time during runtime.
		data.timeStart = Time.time;
	}

	/// <summary>
	/// Used only by LoadReplay, which then replaces data, and with it this timeStart, with the
	/// deserialized object.
	/// </summary>
	private Replay()
	{
		// Track elapsed time during runtime.
		data.timeStart = Time.time;
	}

	public string Filepath { get { return ReplayManager.SavePath + Filename + "." + Extension; } }
	public string Filename { get; private set; }

	public enum GameEvent
	{
		ForceEOG,
		SetSemiQuaver,
		SetQuaver,
		SetMinim,
		SetSemiBreve,
		SetHalt
	}

	[Serializable]
	public class PlayfieldClick : IComparer<PlayfieldClick>
	{
		public int x = -1;
		public int y = -1;

		public PlayfieldClick(int _x, int _y) { x = _x; y = _y; }
		public int Compare(PlayfieldClick lhs, PlayfieldClick rhs) { return lhs.GetFlatPos().CompareTo(rhs.GetFlatPos()); }
		/// <summary>
		/// Row-major index, using the playfield's first dimension as the row width: width 8 and (2,
		/// 3) give 8 * 3 + 2 = 26; LevelBuilder must have a playfield.
		/// </summary>
		public int GetFlatPos() { return LevelBuilder.Get().playfield.GetLength(0) * y + x; }
	}

	[Serializable]
	public class ReplayData
	{
		[Serializable]
		public struct InputEvent
		{
			/// <summary>
			/// key is the ticker's total at capture; x and y are fractions of the screen.
			/// </summary>
			public float key, x, y;
		}

		public int quota0Count;
		public int surplus0Count;
		public int quota1Count;
		public int surplus1Count;
		public int trashCount;
		public int mistakeCount;

		public int initRandomSeed = -1;
		/// <summary>
		/// Clicks are keyed by integer tick step, with several allowed per step; events are keyed
		/// by fractional total, so each time holds a single event.
		/// </summary>
		public SortedList<int, List<PlayfieldClick>> clicks = new SortedList<int, List<PlayfieldClick>>();
		public SortedList<float, GameEvent> events = new SortedList<float, GameEvent>();
		public List<InputEvent> inputs = new List<InputEvent>();

		/// <summary>
		/// timeStart is set at construction, timeBegin at the first event and timeEnd at save; -1
		/// means not yet set.
		/// </summary>
		public float timeStart = -1.0f;
		public float timeBegin = -1.0f;
		public float timeEnd = -1.0f;

		/// <summary>
		/// Largest key, which is the last in the sorted list; First throws on an empty list, so
		/// callers check Count first, as AddEvent does.
		/// </summary>
		public KeyValuePair<float, GameEvent> LatestEvent() { return events.OrderByDescending(d => { return d.Key; }).First(); }
	}

	private sealed class ReplayDataBinder : SerializationBinder
	{
		/// <summary>
		/// Resolves each type name the stream asks for, and throws SerializationException for any
		/// name that doesn't resolve or that IsReplayType rejects.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			// Only the replay's own types and generic collections may be read back.
			Type type = Type.GetType(typeName + ", " + assemblyName, false);
			if (type != null && IsReplayType(type))
			{
				return type;
			}
			throw new SerializationException("Unexpected type in replay: " + typeName);
		}

		/// <summary>
		/// Arrays are judged by their element type and primitives pass. A generic passes only if
		/// every argument passes and its definition passes too. A type then passes if Replay
		/// encloses it at any depth, otherwise only if it lives in System.Collections.Generic.
		/// Example: SortedList&lt;int, List&lt;PlayfieldClick&gt;&gt; passes because int is
		/// primitive, PlayfieldClick is nested in Replay, and both List`1 and SortedList`2 are in
		/// that namespace.
		/// </summary>
		private static bool IsReplayType(Type type)
		{
			if (type.IsArray) { return IsReplayType(type.GetElementType()); }
			if (type.IsPrimitive) { return true; }
			if (type.IsGenericType)
			{
				foreach (Type argument in type.GetGenericArguments())
				{
					if (!IsReplayType(argument)) { return false; }
				}
				type = type.GetGenericTypeDefinition();
			}
			for (Type outer = type.DeclaringType; outer != null; outer = outer.DeclaringType)
			{
				if (outer == typeof(Replay)) { return true; }
			}
			return type.Namespace == "System.Collections.Generic";
		}
	}

	protected ReplayData data = new ReplayData();

	/// <summary>
	/// num 0 counts for the first shippable and any other value for the second. Once a quota count
	/// reaches quotaAmount, further items go to surplus: with quotaAmount 3 and quota0Count 3, the
	/// next item raises surplus0Count.
	/// </summary>
	public void IncrementQuota(int num, int quotaAmount)
	{
		if (num == 0)
		{
			if (data.quota0Count >= quotaAmount) { data.surplus0Count = data.surplus0Count + 1; }
			else { data.quota0Count = data.quota0Count + 1; }
		}
		else
		{
			if (data.quota1Count >= quotaAmount) { data.surplus1Count = data.surplus1Count + 1; }
			else { data.quota1Count = data.quota1Count + 1; }
		}
	}
	public void IncrementTrash() { data.trashCount = data.trashCount + 1; }
	public void IncrementMistake() { data.mistakeCount = data.mistakeCount + 1; }
	public int GetSeed() { return data.initRandomSeed; }
	/// <summary>
	/// A copy in ascending key order, so popping entries from the replay doesn't disturb the
	/// caller's list.
	/// </summary>
	public IList<int> GetClickKeys() { return new List<int>(data.clicks.Keys); }
	public List<PlayfieldClick> PopClick(int key) {
		List<PlayfieldClick> ret = null;
		// Returns null for a step with no clicks; a found entry is removed so it plays only once.
		if (data.clicks.TryGetValue(key, out ret)) { data.clicks.Remove(key); }
		return ret;
	}
	public IList<float> GetEventKeys() { return new List<float>(data.events.Keys); }
	public GameEvent PopEvent(float key) {
		GameEvent ret;
		if (data.events.TryGetValue(key, out ret)) { data.events.Remove(key); }
		return ret;
	}
	/// <summary>
	/// Keys come in recorded order, the order PopInput consumes, so the n-th key pairs with the
	/// n-th popped position.
	/// </summary>
	public IList<float> GetInputKeys() { IList<float> keys = new List<float>(); foreach (var input in data.inputs) { keys.Add(input.key); } return keys; }
	/// <summary>
	/// Returns the zero vector once all inputs are consumed.
	/// </summary>
	public Vector2 PopInput() { if (data.inputs.Count > 0) { var ret = data.inputs[0]; data.inputs.RemoveAt(0); return new Vector2(ret.x, ret.y); } return Vector2.zero; }

	/// <summary>
	/// Month, day, hour, minute and second, each padded to two digits, followed by the level name.
	/// </summary>
	protected static string GetReplayName(string levelName)
	{
		DateTime now = DateTime.Now;
		return string.Format("REPLAY-{0}{1}{2}{3}{4}-{5}",
			now.Month.ToString().PadLeft(2, '0'), now.Day.ToString().PadLeft(2, '0'), now.Hour.ToString().PadLeft(2, '0'), now.Minute.ToString().PadLeft(2, '0'), now.Second.ToString().PadLeft(2, '0'),
			levelName);
	}

	public void AddClick(int step, int x, int y)
	{
		// Add a new click at that step.
		PlayfieldClick newClick = new PlayfieldClick(x, y);
		if (!data.clicks.ContainsKey(step)) { data.clicks.Add(step, new List<PlayfieldClick>()); }
		data.clicks[step].Add(newClick);
	}

	public void AddEvent(GameEvent newEvent)
	{
		// Verify we're not repeating ourselves.
		if (data.events.Count > 0)
		{
			// Compare event times.
			float lastEventKey = data.LatestEvent().Key;
			// An event within 0.1 ticks of the last one replaces it: a last key of 12.05 and a
			// total of 12.1 remove 12.05 and store the new event at 12.1.
			if (Mathf.Abs(lastEventKey - GameStateManager.GetTicker().TicksTotal) < 0.1f)
			{
				data.events.Remove(lastEventKey);
			}
			else if (lastEventKey > GameStateManager.GetTicker().TicksTotal)
			{
				// A total below the last key would put the event out of order, so it is dropped
				// with a warning.
				GameStateManager.LogWarning(string.Format("Attempting to record {0} backwards in time (Key:{1} > Tick:{2})", newEvent.ToString(), lastEventKey.ToString(), GameStateManager.GetTicker().TicksTotal));
				return;
			}
		}
		// There are no events, so this must be the start of our timeline instrumentation.
		else
		{
			// timeBegin marks the first event, the start of the session length that
			// DEBUG_PrintReplay shows.
			data.timeBegin = Time.time;
		}

		float tick = GameStateManager.GetTicker().TicksTotal;
		// Verify we're not repeating event entries at this time.
		if (data.events.ContainsKey(tick)) { data.events[tick] = newEvent; }
		// Add this event to our record.
		else { data.events.Add(tick, newEvent); }
	}

	public void AddInput(Vector2 normalizedPositions)
	{
		// Without a ticker there is no key to file the input under, so it is dropped.
		if (GameStateManager.GetTicker() != null)
		{
			ReplayData.InputEvent input = new ReplayData.InputEvent();
			{
				input.key = GameStateManager.GetTicker().TicksTotal;
				input.x = normalizedPositions.x;
				input.y = normalizedPositions.y;
			}
			data.inputs.Add(input);
		}
	}

	/// <summary>
	/// Returns false when serializing throws, which is signalled by clearing savePath; File.Create
	/// replaces any file of the same name.
	/// </summary>
	public bool SaveReplay()
	{
		// Set the end time to the last elapsed time tracked.
		data.timeEnd = Time.time;
		string savePath = Filepath;
		
		// Format the replay!
		BinaryFormatter binFormatter = new BinaryFormatter();
		// Ensure the directory exists.
		if (!Directory.Exists(ReplayManager.SavePath))
		{
			Directory.CreateDirectory(ReplayManager.SavePath);
		}
		using (FileStream fileStream = File.Create(savePath))
		{
			try
			{
				binFormatter.Serialize(fileStream, data);
				GameStateManager.Log("Replay saved to " + savePath);
			}
			catch (Exception e)
			{
				GameStateManager.LogError("Unable to save Replay!\nError: " + e.ToString());
				savePath = string.Empty;
			}
			finally
			{
				fileStream.Close();
			}
		}

		return (!string.IsNullOrEmpty(savePath));
	}

	/// <summary>
	/// Returns null when the file is missing or reading fails; the name is taken from the path so
	/// that Filepath rebuilds it.
	/// </summary>
	public static Replay LoadReplay(string filepath)
	{
		Replay loadedReplay = null;
		if (File.Exists(filepath))
		{
			// Format the replay!
			try
			{
				BinaryFormatter binFormatter = new BinaryFormatter();
				// Every type named in the stream goes through ReplayDataBinder before it is built.
				binFormatter.Binder = new ReplayDataBinder();
				using (FileStream fileStream = File.OpenRead(filepath))
				{
					loadedReplay = new Replay();
					loadedReplay.data = binFormatter.Deserialize(fileStream) as ReplayData;
					loadedReplay.Filename = System.IO.Path.GetFileNameWithoutExtension(filepath);
					fileStream.Close();
				}
			}
			catch (Exception ex)
			{
				GameStateManager.LogError("Unable to save Replay!\nError: " + ex.Message);
				loadedReplay = null;
			}
		}

		if (loadedReplay != null)
		{
			loadedReplay.DEBUG_PrintReplay();
		}
		return loadedReplay;
	}

	/// <summary>
	/// Logs the header, the tallies, the clicks per step and the events in key order; session time
	/// is timeEnd - timeBegin.
	/// </summary>
	protected void DEBUG_PrintReplay()
	{
		string divider = "==============================\n";
		string logString = string.Format("Replay Data [{0}] \nTimeStart:[{1}] SessionTime:[{2} - {3} = {4}]\n", Filename, data.timeStart, data.timeEnd, data.timeBegin, data.timeEnd - data.timeBegin) + divider;
		logString += string.Format("Shippable A - Quota:{0} Surplus:{1}\n", data.quota0Count, data.surplus0Count);
		logString += string.Format("Shippable B - Quota:{0} Surplus:{1}\n", data.quota1Count, data.surplus1Count);
		logString += string.Format("Mistakes: {0} Trash: {1}\n", data.mistakeCount, data.trashCount);
		logString += "Clicks:";
		foreach (var click in data.clicks) { logString += string.Format("\n\t[{0}] - ", click.Key); for (int i = 0; i < click.Value.Count; i++) { logString += string.Format("{0}({1}, {2})", i == 0 ? string.Empty : ", ", click.Value[i].x, click.Value[i].y); } }
		logString += "\n" + divider + "Events:";
		foreach (var eve in data.events) { logString += string.Format("\n\t[{0}] - {1}", eve.Key, eve.Value.ToString()); }

		GameStateManager.Log(logString);
	}
}
