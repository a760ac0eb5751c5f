// The player's commands, one a line, run between frames: wait, click, press, hold, key, drag, look, replay, quit.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameHost
{
    public static class Commands
    {
        // Runs one command line; false once the player quits.
        public static bool Run(string line, TextWriter output)
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            try
            {
                switch (w[0])
                {
                    case "wait": Player.RunFor(Number(w[1])); break;
                    case "click": Click(new Vector3(Number(w[1]), Number(w[2]), 0f)); break;
                    case "press": Press(w[1], output); break;
                    case "hold": Hold(w[1], Number(w[2]), output); break;
                    case "key": Key(w[1]); break;
                    case "drag": Drag(Number(w[1]), Number(w[2]), output); break;
                    case "look": Look(output); break;
                    case "replay": Replay(output); break;
                    case "quit": return false;
                    default: output.WriteLine("unknown command: " + w[0] + " (wait, click, press, hold, key, drag, look, replay, quit)"); break;
                }
            }
            catch (IndexOutOfRangeException) { output.WriteLine("missing argument: " + line); }
            catch (FormatException) { output.WriteLine("not a number: " + line); }
            return !Application.QuitRequested;
        }

        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        // The mouse pressed at a world point for one frame, then released (InputManager sees both).
        static void Click(Vector3 world)
        {
            Camera cam = Camera.main;
            Input.SetMousePosition(cam != null ? cam.WorldToScreenPoint(world) : world);
            Input.SetMouseButton(0, true);
            Player.Frame();
            Input.SetMouseButton(0, false);
            Player.Frame();
        }

        // The player presses the active Button of that name.
        static void Press(string name, TextWriter output)
        {
            Button button = Buttons().FirstOrDefault(b => b.name == name);
            if (button == null) output.WriteLine("no active button " + name + "; buttons: " + ButtonNames());
            else if (!button.interactable) output.WriteLine(name + " is not interactable");
            else button.onClick.Invoke();
        }

        // The pointer pressed on the named object, held for that long while the game runs, then lifted
        // (its pointer handlers see both; one no longer on screen gets no release).
        static void Hold(string name, float seconds, TextWriter output)
        {
            GameObject target = Active<MonoBehaviour>().FirstOrDefault(b => b is IPointerDownHandler && b.name == name && Reachable(b))?.gameObject;
            if (target == null) { output.WriteLine("nothing to hold named " + name); return; }
            var e = new PointerEventData(EventSystem.current) { pointerEnter = target };
            foreach (IPointerDownHandler h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
            Player.RunFor(seconds);
            foreach (IPointerUpHandler h in target.GetComponents<IPointerUpHandler>()) if (((Behaviour)h).isActiveAndEnabled) h.OnPointerUp(e);
        }

        // A key (KeyCode name, e.g. F1) or a named input button (Back, SpeedLow...) held for one frame.
        static void Key(string name)
        {
            bool isKey = Enum.TryParse(name, true, out KeyCode key) && !int.TryParse(name, out _);
            for (int down = 1; down >= 0; down--)
            {
                if (isKey) Input.SetKey(key, down == 1); else Input.SetButton(name, down == 1);
                Player.Frame();
            }
        }

        // A pointer drag of (dx, dy) screen pixels over ten frames on the active screen that takes drags.
        static void Drag(float dx, float dy, TextWriter output)
        {
            MonoBehaviour target = Active<MonoBehaviour>().FirstOrDefault(b => b is IDragHandler);
            if (target == null) { output.WriteLine("nothing to drag here"); return; }
            var e = new PointerEventData(EventSystem.current) { eligibleForClick = false, pointerDrag = target.gameObject };
            (target as IBeginDragHandler)?.OnBeginDrag(e);
            for (int i = 0; i < 10; i++)
            {
                e.delta = new Vector2(dx / 10f, dy / 10f);
                e.position += e.delta;
                ((IDragHandler)target).OnDrag(e);
                Player.Frame();
            }
            (target as IEndDragHandler)?.OnEndDrag(e);
            Player.Frame();
        }

        // Asks the ReplayManager, by the engine's message, to play the newest replay when the next level starts.
        static void Replay(TextWriter output)
        {
            GameStates.GameStateManager gsm = GameStates.GameStateManager.Get(true);
            if (gsm != null) gsm.gameObject.SendMessage("PlayRecording");
            if (gsm == null || !gsm.replays.IsReplaying()) output.WriteLine("no replay to play");
        }

        // The active state, the overlays, the buttons, the text of every Text shown (not see-through, not
        // out of view) and the achievements; in a level also the counters and the board: the junctions a
        // click toggles, the widgets and the lamps, at world points.
        public static void Look(TextWriter output)
        {
            GameStates.GameStateManager gsm = GameStates.GameStateManager.Get(true);
            bool inLevel = GameStates.GameStateManager.IsInGameState();
            output.WriteLine("state: " + Scenes.StateName() + "   overlays: " + Scenes.OverlayNames() + (inLevel ? string.Format(CultureInfo.InvariantCulture, "   time left: {0:0.0}s", gsm.TimeRemaining) : ""));
            output.WriteLine("buttons: " + ButtonNames());
            foreach (Text t in Active<Text>())
                if (!string.IsNullOrEmpty(t.text) && t.text != t.name && t.color.a > 0f && InView(t) && t.GetComponentInParent<AchievementEntry>() == null) output.WriteLine("  " + t.name + ": " + t.text.Replace("\n", " "));
            AchievementEntry[] achievements = Active<AchievementEntry>();   // each as its entry shows it: covered, crossed off, or its count
            if (achievements.Length > 0) output.WriteLine("  achievements: " + string.Join(", ", achievements.Select(a => a.targetAchievement + (a.hider.activeSelf ? " hidden" : a.crossImage.enabled ? " done" : a.progressGroup.alpha > 0f ? " " + a.numerator.text + "/" + a.denominator.text : ""))));
            foreach (SplitFlapDisplay board in Active<SplitFlapDisplay>())   // the split-flap counters read as text
            {
                string shown = new string(board.GetComponentsInChildren<SplitFlapDigit>().Select(d => d.Character).ToArray());
                if (shown.Trim().Length > 0) output.WriteLine("  " + board.transform.parent.name + "/" + board.name + ": " + shown);
            }
            if (!inLevel) return;
            output.WriteLine("  junctions: " + string.Join(", ", Active<Junction>().Where(j => j.Cell != null && j.Cell.canToggleDir).Select(j => At(j) + " " + j.Cell.Direction)));
            output.WriteLine("  widgets: " + string.Join(", ", Active<Widget>().Select(w => w.WidgetName + " " + At(w))));
            Lamp[] lamps = Active<Lamp>().Where(l => l.IsCreated).ToArray();   // hung from the level's lamp tiles
            if (lamps.Length > 0) output.WriteLine("  lamps: " + string.Join(", ", lamps.Select(l => At(l) + (l.IsLit ? " lit" : " dark"))));
        }

        // The world point at the middle of the cell an entity stands on (what `click` takes); a widget,
        // which covers a cell from its top left corner, at its middle where it is now on its way.
        static string At(Component c)
        {
            Vector3 p = c.transform.position;
            return c is Widget ? Point(p.x + 0.5f, p.y - 0.5f) : Point(Mathf.Floor(p.x) + 0.5f, Mathf.Ceil(p.y) - 0.5f);
        }

        static string Point(float x, float y) { return string.Format(CultureInfo.InvariantCulture, "({0:0.#} {1:0.#})", x, y); }

        // Buttons the player can reach: active, in view, on a screen not left (IGRunning stays on) and,
        // while an overlay is up, on an overlay (it covers the screen below).
        static Button[] Buttons() { return Active<Button>().Where(Reachable).ToArray(); }

        static bool Reachable(Component c)
        {
            bool covered = GameStates.GameStateManager.Get(true)?.HasOverlay() == true;
            return InView(c) && c.GetComponentInParent<GameStates.GameState>() is var s && (s == null || s.CurrentStatus != GameStates.GameState.Status.FINISHED && (!covered || s.IsOverlayState()));
        }

        // Out of view: on a slider still at (or back at) its hidden start.
        static bool InView(Component c) { return !(c.GetComponentInParent<TransformSlider>() is TransformSlider s && s.NormalizedStatePos() == 0f); }

        static string ButtonNames() { return string.Join(" ", Buttons().Select(b => b.interactable ? b.name : "(" + b.name + ")").Distinct()); }

        public static T[] Active<T>() where T : Behaviour
        {
            return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.isActiveAndEnabled).ToArray();
        }
    }
}
