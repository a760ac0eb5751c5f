using UnityEngine;

/// <summary>
/// The roll-down door over the factory floor. It drops over the factory for the results, the pause
/// screen and the cutscenes, and lifts when play resumes or a level begins. It moves in unscaled
/// time, because it lifts while the game is still paused (OLPaused's outro waits for IsUp). While
/// it moves it is neither up nor down. The scene starts with the door down.
/// </summary>
public class EOGShutters : MonoBehaviour
{
    private static EOGShutters _instance = null;

    /// <summary>
    /// Local y of the door when lifted clear of the factory, and when down over it.
    /// </summary>
    public float upY = 12f;
    public float downY = 0f;
    public float dropDuration = 0.6f;
    public float liftDuration = 0.8f;

    private enum DoorState { Down, Lifting, Up, Dropping }
    private DoorState state = DoorState.Down;
    private float timer;
    private float fromY;

    public static EOGShutters Get()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<EOGShutters>();
        }
        return _instance;
    }

    /// <summary>
    /// Drops the door, at once when instant; a door already down or dropping stays as it is.
    /// </summary>
    public static void DropDoor(bool instant = false)
    {
        EOGShutters door = Get();
        if (door == null)
        {
            GameStateManager.LogWarning("No EOGShutters in the scene to drop.");
            return;
        }
        if (instant)
        {
            door.state = DoorState.Down;
            door.SetY(door.downY);
        }
        else if (door.state == DoorState.Up || door.state == DoorState.Lifting)
        {
            door.Begin(DoorState.Dropping);
        }
    }

    /// <summary>
    /// Lifts the door; a door already up or lifting stays as it is.
    /// </summary>
    public static void LiftDoor()
    {
        EOGShutters door = Get();
        if (door == null)
        {
            GameStateManager.LogWarning("No EOGShutters in the scene to lift.");
            return;
        }
        if (door.state == DoorState.Down || door.state == DoorState.Dropping)
        {
            door.Begin(DoorState.Lifting);
        }
    }

    public bool IsDown()
    {
        return state == DoorState.Down;
    }

    public bool IsUp()
    {
        return state == DoorState.Up;
    }

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        SetY(state == DoorState.Up ? upY : downY);
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// A move starts from where the door is, so one that reverses another does not jump.
    /// </summary>
    private void Begin(DoorState move)
    {
        fromY = transform.localPosition.y;
        timer = 0f;
        state = move;
    }

    private void Update()
    {
        if (state != DoorState.Dropping && state != DoorState.Lifting)
        {
            return;
        }
        bool dropping = state == DoorState.Dropping;
        float duration = dropping ? dropDuration : liftDuration;
        float toY = dropping ? downY : upY;
        timer += Time.unscaledDeltaTime;
        if (timer >= duration)
        {
            state = dropping ? DoorState.Down : DoorState.Up;
            SetY(toY);
        }
        else if (dropping)
        {
            // The door bounces as it lands.
            SetY(Ease.BounceEaseOut(timer, fromY, toY - fromY, duration));
        }
        else
        {
            SetY(Ease.CubicEaseIn(timer, fromY, toY - fromY, duration));
        }
    }

    private void SetY(float y)
    {
        Vector3 pos = transform.localPosition;
        pos.y = y;
        transform.localPosition = pos;
    }
}
