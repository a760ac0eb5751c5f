/*
 * Drives a shipping counter panel for one Terminal through three optional widgets: a split-flap
 * counter, an LED message queue and a two-part bar. AssignShippable binds the terminal and shows
 * the widgets, and UpdateCounterDisplays refreshes them from the terminal's counts.
 * UpdateCounterDisplays must follow AssignShippable because it reads target without a null check.
 * Reset unbinds the terminal and hides the widgets, and ResizeMessage, registered in Start,
 * rescales the split-flap digits on every game state change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ShippingDisplay : MonoBehaviour
{
    [SerializeField]
    private RectTransform xform;

    public RectTransform XForm
    {
        get
        {
            if (!xform)
            {
                xform = GetComponent<RectTransform>();
            }
            return xform;
        }
    }    
    public LEDDisplay display;
    public DoubleBar bar;
    public SplitFlapDisplay splitDisplay;

    /// <summary>
    /// Set by AssignShippable and cleared by Reset; GetUpperBound returns 0 while it is null.
    /// </summary>
    protected Terminal target = null;

    // Start is called before the first frame update
    void Start()
    {
        GameStateManager.RegisterOnGameStateChangeCallback(ResizeMessage);
    }

    public void Reset()
    {
        target = null;
        if(splitDisplay)
        {
            splitDisplay.gameObject.SetActive(false);
        }
        if(display)
        {
            display.PurgeQueue();
            display.gameObject.SetActive(false);
        }
        if(bar)
        {
            bar.gameObject.SetActive(false);
        }
    }

    public void AssignShippable(Terminal terminal)
    {
        target = terminal;
        if(splitDisplay)
        {
            splitDisplay.gameObject.SetActive(true);
            splitDisplay.Init(terminal.GetPrettyName());
            // Starts at zero good items out of the reachable maximum, both padded to two digits:
            // quota 10, max 12 and no bad items give "00/10".
            splitDisplay.SetString("00/" + GetUpperBound().ToString().PadLeft(2, '0'));
            splitDisplay.SetColor(Color.white, true);
        }
        if(display)
        {
            display.gameObject.SetActive(true);            
            LEDDisplay.LEDMessage m = display.AddMessage(terminal.GetPrettyName());
            if(m != null)
            {
                // Only the name and the DONE message set keepInQueue; the flashing quota messages
                // leave it unset.
                m.keepInQueue = true;
            }
        }
        if(bar)
        {
            bar.gameObject.SetActive(true);
            // The bar is split into the quota and the headroom above it, so quota 10 and max 12
            // give segments of 10 and 2.
            bar.Init(terminal.quota, terminal.max - terminal.quota);
        }
    }

    /// <summary>
    /// Returns the most good items still reachable: the quota, or fewer once bad items eat into
    /// max. Quota 10, max 12 and BadCount 3 give min(10, 9) = 9.
    /// </summary>
    private int GetUpperBound()
    {
        if(target == null)
        {
            return 0;
        }
        return Mathf.Min(target.quota, target.max - target.BadCount);
    }

    public void UpdateCounterDisplays()
    {
        if(splitDisplay)
        {
            int maxVal = GetUpperBound();
            splitDisplay.SetStringScattered(new string[] { target.GoodCount.ToString().PadLeft(2, '0') + "/" + maxVal.ToString().PadLeft(2, '0') });
            // Red when the bound has dropped below the quota, and this check wins over green;
            // green when the good count reaches a bound that still covers the quota. In any other
            // case the colour set earlier stays.
            if (maxVal <= target.quota - 1)
            {
                splitDisplay.SetColor(Color.red, false);
            }
            else if (maxVal == target.GoodCount)
            {
                splitDisplay.SetColor(Color.green, false);
            }                                    
        }
        if(bar)
        {
            bar.SetCount(target.GoodCount);
            bar.SetShippedMistakes(target.BadCount);
        }
        if(display)
        {
            int numMatched = target.GetNumMatched();
            // Exactly at the quota, four flashing messages are queued, alternating QUOTA and MET.
            // Any AddMessage may return null, and then that message's settings are skipped.
            if(numMatched == target.quota)
            {
                LEDDisplay.LEDMessage m = display.AddMessage("QUOTA");
                if (m != null)
                {
                    m.mode = LEDDisplay.LEDMessage.AnimMode.Flash;
                    m.animTarget = 1;
                    m.speed = 0.5f;
                }
                m = display.AddMessage(" MET");
                if (m != null)
                {
                    m.mode = LEDDisplay.LEDMessage.AnimMode.Flash;
                    m.animTarget = 1;
                    m.speed = 0.5f;
                }
                m = display.AddMessage("QUOTA");
                if (m != null)
                {
                    m.mode = LEDDisplay.LEDMessage.AnimMode.Flash;
                    m.animTarget = 1;
                    m.speed = 0.5f;
                }
                m = display.AddMessage(" MET");
                if (m != null)
                {
                    m.mode = LEDDisplay.LEDMessage.AnimMode.Flash;
                    m.animTarget = 1;
                    m.speed = 0.5f;
                }
            }
            else if(target.IsFull())
            {
                LEDDisplay.LEDMessage m = display.AddMessage("DONE!!!");
                if(m!=null)
                {
                    m.keepInQueue = true;
                }
            }
        }
    }

    public void ResizeMessage()
    {
        if(!gameObject.activeSelf)
        {
            return;
        }
        if(splitDisplay && splitDisplay.digitsScaler != null && splitDisplay.digitsXform != null)
        {
            Vector3[] cornerPts = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so yDist is
            // the height and xDist the width in world space.
            splitDisplay.digitsXform.GetWorldCorners(cornerPts);
            float yDist = Mathf.Abs(cornerPts[0].y - cornerPts[1].y);
            float xDist = Mathf.Abs(cornerPts[1].x - cornerPts[2].x);
            Vector3 scaleVec = Vector3.one;
            // Fits the digits into a 3:1 box: a 600×100 rect is wider than 3:1 and scales by its
            // height to 100, while a 240×100 rect scales by width/3 to 80.
            if(xDist/yDist > 3f)
            {
                scaleVec.Set(yDist, yDist, 1);
            }
            else
            {
                scaleVec.Set(xDist/3, xDist/3, 1);
            }
            splitDisplay.digitsScaler.localScale = scaleVec;
        }
    }
}
