using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of the SS_ scripts that decide what a Spawnpoint drops and when. Execute runs as a
/// coroutine once the game is running, after every spawnpoint of the level has had PostInit, and
/// Pause counts beats of the grid, so spawning follows the belts' speed and stops with them.
/// </summary>
public abstract class SpawnpointScript : MonoBehaviour
{
    /// <summary>
    /// Draws without replacement: every item added comes out once before the bag is refilled.
    /// </summary>
    public class ScrabbleBag
    {
        public delegate void OnReplaceTriggered();
        public OnReplaceTriggered OnReplaceCB;

        private List<string> items = new List<string>();
        private List<string> firstItems = new List<string>();
        private List<string> contents = new List<string>();

        public int Count
        {
            get { return contents.Count; }
        }

        public void Add(string item)
        {
            items.Add(item);
            contents.Add(item);
        }

        /// <summary>
        /// A first item comes out before the others each time the bag is full.
        /// </summary>
        public void Add(string item, bool first)
        {
            Add(item);
            if (first)
            {
                firstItems.Add(item);
            }
        }

        public string Pick()
        {
            if (contents.Count <= 0)
            {
                Replace();
            }
            if (contents.Count <= 0)
            {
                return string.Empty;
            }

            foreach (string first in firstItems)
            {
                if (contents.Count == items.Count && contents.Contains(first))
                {
                    return Pick(first);
                }
            }
            return Pick(contents[GameStateManager.RandRange(0, contents.Count)]);
        }

        /// <summary>
        /// Takes that item out, or gives an empty string if the bag has none of it left.
        /// </summary>
        public string Pick(string item)
        {
            return contents.Remove(item) ? item : string.Empty;
        }

        public void Replace()
        {
            contents.Clear();
            contents.AddRange(items);
            if (OnReplaceCB != null)
            {
                OnReplaceCB();
            }
        }
    }

    /// <summary>
    /// Picks by what is on the board: an item added with a range is kept between that many in the
    /// scene, and an item added with a partner is given only while there are fewer of it than of
    /// the partner plus the allowance.
    /// </summary>
    public class RiggedBag
    {
        private class Entry
        {
            public string item;
            public int min;
            public int max;
            public string partner;
        }

        private SpawnpointScript owner;
        private List<Entry> entries = new List<Entry>();

        public RiggedBag(SpawnpointScript owner)
        {
            this.owner = owner;
        }

        public void Add(string item, int allowance, string partner)
        {
            entries.Add(new Entry { item = item, min = 0, max = allowance, partner = partner });
        }

        public void Add(string item, int min, int max)
        {
            entries.Add(new Entry { item = item, min = min, max = max, partner = null });
        }

        public string Pick()
        {
            List<string> needed = new List<string>();
            List<string> allowed = new List<string>();
            List<string> all = new List<string>();
            foreach (Entry entry in entries)
            {
                int count = owner.WidgetsInSceneWithName(entry.item);
                all.Add(entry.item);
                if (entry.partner != null)
                {
                    if (count < owner.WidgetsInSceneWithName(entry.partner) + entry.max)
                    {
                        needed.Add(entry.item);
                    }
                }
                else if (count < entry.min)
                {
                    needed.Add(entry.item);
                }
                else if (count < entry.max)
                {
                    allowed.Add(entry.item);
                }
            }

            List<string> from = (needed.Count > 0) ? needed : ((allowed.Count > 0) ? allowed : all);
            return (from.Count > 0) ? from[GameStateManager.RandRange(0, from.Count)] : string.Empty;
        }
    }

    private bool looping = false;
    private int beatsCounted = 0;
    private List<LogicCell> runway = new List<LogicCell>();
    private List<string> held = new List<string>();

    /// <summary>
    /// True while the script runs; false once its spawnpoint is cleaned up for a restart or a new
    /// level.
    /// </summary>
    protected bool Looping
    {
        get { return looping; }
    }

    /// <summary>
    /// Called by the Spawnpoint that owns this script.
    /// </summary>
    internal bool Prepare()
    {
        LogicCell.OnGridBeat += OnGridBeat;
        bool prepared = InitImpl();
        StartCoroutine(Run());
        return prepared;
    }

    private IEnumerator Run()
    {
        // PostInit reaches every spawnpoint in the same frame as this starts, so waiting a frame
        // lets every script find its siblings first.
        do
        {
            yield return null;
        } while (!GameStateManager.IsInGameRunning());

        looping = true;
        yield return Execute();
    }

    void OnDisable()
    {
        LogicCell.OnGridBeat -= OnGridBeat;
        StopAllCoroutines();
        looping = false;
        CleanUp();
    }

    private void OnGridBeat()
    {
        ++beatsCounted;
        if (held.Count > 0 && !RunwayIsOccupied())
        {
            string widgetName = held[0];
            held.RemoveAt(0);
            ResourceManager.Get().Spawn(widgetName, transform.position);
        }
    }

    protected virtual bool InitImpl()
    {
        return true;
    }

    protected abstract IEnumerator Execute();

    public virtual void PostInit()
    {
    }

    protected virtual void CleanUp()
    {
    }

    /// <summary>
    /// Waits that many beats of the grid; at least one frame passes even for 0.
    /// </summary>
    protected IEnumerator Pause(int beats)
    {
        int until = beatsCounted + beats;
        do
        {
            yield return null;
        } while (beatsCounted < until);
    }

    /// <summary>
    /// Drops the widget here, or once the runway is clear if a widget is on it.
    /// </summary>
    public void Spawn(string widgetName)
    {
        if (string.IsNullOrEmpty(widgetName))
        {
            GameStateManager.LogWarning("[" + GetType().Name + "] - asked to spawn nothing!", gameObject);
            return;
        }
        if (held.Count > 0 || RunwayIsOccupied())
        {
            held.Add(widgetName);
            return;
        }
        ResourceManager.Get().Spawn(widgetName, transform.position);
    }

    protected bool Load(string widgetName)
    {
        return ResourceManager.Get().Load(widgetName, "Spawnable", "Level") || (null != ResourceManager.Get().FindPrefab<Object>(widgetName));
    }

    protected int WidgetsInSceneWithName(params string[] widgetNames)
    {
        return ResourceManager.Get().NumWidgetsSpawnedOfName(widgetNames);
    }

    protected int TotalWidgetsInScene()
    {
        return ResourceManager.Get().NumWidgetsSpawned();
    }

    protected bool HasWidgetInSceneWithName(params string[] widgetNames)
    {
        return ResourceManager.Get().HasWidgetsSpawnedOfName(widgetNames);
    }

    /// <summary>
    /// A cell that must be free of widgets before this spawnpoint drops one.
    /// </summary>
    public void AddToRunway(int x, int y)
    {
        LogicCell cell = LevelBuilder.Get().GetCell(x, y);
        if (cell != null && !runway.Contains(cell))
        {
            runway.Add(cell);
        }
    }

    private bool RunwayIsOccupied()
    {
        foreach (LogicCell cell in runway)
        {
            if (cell.GetWidget() != null)
            {
                return true;
            }
        }
        return false;
    }
}
