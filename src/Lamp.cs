/*
 * Hangs a lamp sprite from a chain of pooled hinge-joint links and animates its light switching
 * on. CreateChain builds the chain from the root body down to the lamp's own hinge. It takes links
 * from a pool that Start prefills and Reset(true) refills; Reset without flushing keeps the chain
 * and only straightens it. TurnOn arms a countdown that Update spends on a dark delay, a random
 * flicker and then a linear ramp, writing the intensity into the light sprite's alpha each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Lamp : MonoBehaviour
{
    /// <summary>
    /// Stays white; LightColor only ever overwrites the alpha.
    /// </summary>
    private Color cachedLightColor = new Color(1f, 1f, 1f, 0f);

    private const int PREBAKE_LINK_COUNT = 5;

    [SerializeField]
    private Transform linkPrefab;
    [SerializeField]
    private SpriteRenderer lampLight;
    public float flickerDuration = .3f;
    public float rampUpDuration = 1.2f; 

    [SerializeField]
    private SpriteRenderer lampSprite;

    [SerializeField]
    private HingeJoint lampHinge;
    [Range(0, 1)]
    [SerializeField]
    protected float lightIntensity;
    /// <summary>
    /// Countdown armed by TurnOn. Update animates only while it is positive, and Reset and
    /// KillLight park it at -1.
    /// </summary>
    protected float timer;

    /// <summary>
    /// Active links from the root downward. The lamp's own hinge never goes in here, so Reset and
    /// updateInput act only on the links above it.
    /// </summary>
    private List<HingeJoint> links = new List<HingeJoint>();
    private Stack<HingeJoint> disabledLinks = new Stack<HingeJoint>(); // For reuse

    /// <summary>
    /// Each link adds linkLength - 2 * linkOverlap of height to the chain, which is 0.3 with these
    /// defaults.
    /// </summary>
    public float linkLength = .5f;
    public float linkOverlap = .1f;

    public Rigidbody root;

    private bool isLit = false;

    private float yPos;
    private Color _cachedColor = Color.white;

    public float GetLightIntensity()
    {
        return lightIntensity;
    }

    public Color LightColor {
        get {
            // Color is a struct, so callers get a copy whose alpha is the intensity at the moment
            // of the read.
            cachedLightColor.a = lightIntensity;
            return cachedLightColor;
        }
    }

    public bool IsLit {
        get {
            return isLit;
        }
        protected set {
            isLit = value;
        }
    }

    /// <summary>
    /// True once CreateChain has reached the lamp hinge; false before that and after Reset(true).
    /// </summary>
    public bool IsCreated {
        get {
            return lampSprite.enabled;
        }
    }

    // Use this for initialization
    void Start()
    {
        IsLit = false;
        lightIntensity = 0f;
        lampLight.color = LightColor;
        lampSprite.enabled = false;

        // Prefills the pool so the first chains need no instantiation.
        for (int i = 0; i < PREBAKE_LINK_COUNT; i++)
        {
            var obj = Object.Instantiate<Transform>(linkPrefab, transform);
            obj.gameObject.SetActive(false);
            disabledLinks.Push(obj.GetComponent<HingeJoint>());
        }
    }

    public void Reset(bool flushLinks = false)
    {
        timer = -1f;
        IsLit = false;
        lightIntensity = 0f;
        lampLight.color = LightColor;

        transform.localRotation = Quaternion.identity;
        // Flushing hides the lamp and returns every link to the pool, so IsCreated turns false and
        // the next CreateChain starts from nothing.
        if (flushLinks)
        {
            lampSprite.enabled = false;
            while (links.Count > 0)
            {
                var link = links[0];
                links.Remove(link);

                link.gameObject.SetActive(false);
                disabledLinks.Push(link);
            }
        }
        else
        {
            // Without a flush the chain is kept and each link is only swung back to rest.
            for (int i = 0; i < links.Count; i++)
            {
                links[i].transform.localRotation = Quaternion.identity;
            }
        }
    }

    /// <summary>
    /// CreateChain does not release links already in use, so Reset(true) must come first when a
    /// chain exists. normalizedXPos is shifted down by 0.5 before it becomes the root anchor's x.
    /// </summary>
    public void CreateChain(float normalizedXPos, float yDistance, Vector2 pos)
    {
        normalizedXPos -= .5f;
        yPos = yDistance;

        // Position
        transform.localPosition = new Vector3(pos.x, pos.y, transform.localPosition.z);

        // Example with the defaults and yDistance 1: 1 / 0.3 = 3.33 and wholePart = 4, so
        // remainder = -0.67. The remainder is never positive.
        float totalHeight = yPos / (linkLength - 2 * linkOverlap);
        int wholePart = Mathf.CeilToInt(totalHeight);
        float remainder = totalHeight - wholePart;

        HingeJoint lastHinge = null;
        for (int i = 0; i < wholePart; i++)
        {
            HingeJoint curHinge = null;
            // The lamp hinge always closes the chain. If wholePart is 1, the lamp hangs straight
            // from root; if it is 0, nothing is built and the lamp stays hidden.
            if (i == wholePart - 1)
            {
                curHinge = lampHinge;
                lampSprite.enabled = true;
            }
            else if (disabledLinks.Count > 0)
            {
                curHinge = disabledLinks.Pop();
                links.Add(curHinge);
                curHinge.transform.localRotation = Quaternion.identity;
                curHinge.gameObject.SetActive(true);
            }
            else
            {
                var obj = Object.Instantiate<Transform>(linkPrefab, transform);
                curHinge = obj.GetComponent<HingeJoint>();
                links.Add(curHinge);
                curHinge.gameObject.SetActive(true);
            }

            // We want to overlap all the lines a little
            var connectedAnchor = new Vector3(0, -.5f + linkOverlap, 0);
            var anchor = new Vector3(0, .5f - linkOverlap, 0);
            // Only the top hinge attaches to root. Adding the non-positive remainder to its anchor
            // shortens it, so the chain length matches yDistance rather than a whole number of
            // links.
            if (lastHinge == null)
            {
                // Offset the anchor if this is our first hinge - this is shortening the last pendulum
                curHinge.connectedBody = root;
                anchor.y += remainder;

                connectedAnchor.x = normalizedXPos;
                connectedAnchor.y += Random.Range(-.05f, .05f);
            }
            else
            {
                curHinge.connectedBody = lastHinge.GetComponent<Rigidbody>();
            }

            curHinge.connectedAnchor = connectedAnchor;
            curHinge.anchor = anchor;

            lastHinge = curHinge;
        }
    }

    /// <summary>
    /// With the defaults the timer starts between 1.5 and 1.8, so the random part delays the
    /// flicker.
    /// </summary>
    public void TurnOn()
    {
        // Start the timer to turn on
        timer = flickerDuration + rampUpDuration + Random.Range(0, flickerDuration);

        // Play our startup sound
        if (startupSound != null)
        {
            startupSound.Play();
        }
    }

    public void TurnOff()
    {
        StartCoroutine(TurnOffCoroutine());
    }

    public IEnumerator TurnOffCoroutine()
    {
        // The random delay of 0 to 1 second keeps several lamps from going dark in the same frame.
        // The Reset after it keeps the chain.
        yield return new WaitForSeconds(Random.Range(0f, 1f));
        Reset();
    }

    protected void KillLight()
    {
        // Turn off light!
        timer = -1;
        IsLit = false;
        lightIntensity = 0f;
        lampLight.color = LightColor;
    }

    public void OnGameReset()
    {
        Reset();
    }

    bool ShouldUpdate()
    {
        return timer > 0;
    }

    public AudioSourceIntercept startupSound;

    void Update()
    {
        // Mathf.Lerp clamps, so the sprite's grey level stays between 0.5 and 1. It updates every
        // frame, even when the light is idle.
        float grayscale = Mathf.Lerp(.5f, 1f, GameStateManager.Get().TotalLampIntensity());
        _cachedColor.r = grayscale;
        _cachedColor.g = grayscale;
        _cachedColor.b = grayscale;
        lampSprite.color = _cachedColor;

        if (!ShouldUpdate())
        {
            return;
        }

        // Tick our timer
        timer -= Time.deltaTime;

        // Handle animation cases
        float animTimer = Mathf.Max(timer, 0);
        // Delay phase: the timer is still above flicker plus ramp, so the light stays dark.
        if (animTimer > (rampUpDuration + flickerDuration))
        {
            lightIntensity = 0f;
        }
        else if (animTimer > rampUpDuration)
        {
            // Calc flicker
            animTimer -= rampUpDuration;
            // t falls from 1 to 0 across the flicker window, and the light is on only while Random
            // * t > 0.65. At t = 1 that is a 35% chance per frame; below t = 0.65 it is never on.
            animTimer = Mathf.Clamp01((animTimer) / flickerDuration);
            animTimer = Mathf.Lerp(0f, Random.Range(0f, 1f), animTimer);

            lightIntensity = animTimer > (.65f) ? 1f : 0f;
        }
        else if (timer > 0)
        {
            // Ramp up
            animTimer = 1f - Mathf.Clamp01((animTimer) / rampUpDuration);
            // Rises linearly from 0 when the timer equals rampUpDuration to 1 as it reaches 0.
            lightIntensity = animTimer;
        }
        else
        {
            // Runs exactly once: after this frame the timer is not positive and ShouldUpdate stops
            // the animation.
            IsLit = true;
            lightIntensity = 1;
        }

        lampLight.color = LightColor;
    }

    public float ForceStrngth = 1.0f;

    public void updateInput(InputManager.GameInput input)
    {
        if (links.Count > 0 && input.state == InputManager.GameInput.eInputState.TRIGGERED)
        {
            // Only pooled links can be picked, never the lamp hinge, and nothing happens before a
            // chain exists.
            var rigidBody = links[Random.Range(0, links.Count)].GetComponent<Rigidbody>();
            var angle = Random.Range(0f, 2f * Mathf.PI);
            // The y component is 0.5 * cos + 0.5, which lies between 0 and 1, so the push never
            // points down. For example, angle 0 gives (1, 1) and angle PI gives (-1, 0).
            var force = new Vector3(Mathf.Cos(angle), .5f * Mathf.Cos(angle) + .5f, 0);
            rigidBody.AddForce(force * ForceStrngth, ForceMode.Impulse);
        }
    }
}
