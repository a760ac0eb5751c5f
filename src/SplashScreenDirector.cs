/*
 * Runs the splash sequence on a timer once Play is called. It fires timed events (outlines and
 * music, sparkle, shape attack, clearing) and then loads the Main scene. A click or touch switches
 * to a fade-out that counts the timer back down, lowering the volume and raising a blackout before
 * the same scene load. Only one timed event can fire per frame, chosen by the else-if order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashScreenDirector : MonoBehaviour
{
    private bool isPlaying = false;
    private bool isFading = false;

    public float timer;

    public SparkleMask sparkle;

    public GameObject outlinesGO;
    public Image brightness;
    public Image logo;
    public Image textOverlap;
    public Image blackout;

    public AudioSource source;
    private float soundVolume;

    public Text debugTimer;

    public float durationInSeconds = 5.73f;
    public float kickAtSecond = 1.245f;
    public float attackAtSecond = 1.609f;
    public float clearedAtSecond = 4.5f;
    public Graphic[] faders = new Graphic[0];
    public Fling[] shapes = new Fling[0];

    public float maxBrightness = 0.5f;
    private Color _cachedBlackoutColor = Color.black;

    public void Play()
    {
        isPlaying = true;
    }

    // Use this for initialization
    void Start()
    {
        brightness.CrossFadeAlpha(0.0f, 0.0f, false);
        textOverlap.color = new Color(0.25f, 0.25f, 0.25f, 0.0f);

        // Reads the saved effects volume, defaulting to 0.5, and clamps it to 0..1; this is the
        // level the fade-out lowers from.
        soundVolume = Mathf.Clamp01(PlayerPrefs.GetFloat("SfxVolume", 0.5f));
        source.volume = soundVolume;
    }

    /// <summary>
    /// Despite the name, oldTimer is the value timer will hold after this frame's increment. So
    /// this is true on the frame whose step will carry timer past atSecond; with timer at 0,
    /// Passes(0) is true on the first playing frame.
    /// </summary>
    private bool Passes(float atSecond)
    {
        // Timer has gone past 'atSecond' but previously had not.
        float oldTimer = timer + Time.deltaTime;
        return oldTimer > atSecond && timer <= atSecond;
    }

    // Update is called once per frame
    void Update()
    {
        if (!isPlaying)
            return;

        // The fade branch returns before the increment, so timed events stop once skipping starts.
        if (isFading)
        {
            timer -= Time.deltaTime;
            if (timer > 0)
            {
                // timer starts at durationInSeconds - clearedAtSecond, which is 1.23 with the
                // defaults. So t falls from 1 to 0 while the volume drops to zero and the blackout
                // alpha rises to 1.
                float t = timer / (durationInSeconds - clearedAtSecond);
                source.volume = Mathf.Lerp(0.0f, soundVolume, t);

                _cachedBlackoutColor.a = 1.0f - t;
                blackout.color = _cachedBlackoutColor;
            }
            else
            {
                SceneManager.LoadScene("Main", LoadSceneMode.Single);
            }
            return;
        }
        else if (Input.GetMouseButtonUp(0) || Input.touchCount > 0)
        {
            isFading = true;
            timer = durationInSeconds - clearedAtSecond;
            textOverlap.color = Color.clear;
            blackout.CrossFadeAlpha(1.0f, timer, false);
            _cachedBlackoutColor.a = 0.0f;
            blackout.color = _cachedBlackoutColor;
            return;
        }
        else if (Passes(durationInSeconds))
        {
            SceneManager.LoadScene("Main", LoadSceneMode.Single);
        }
        else if (Passes(clearedAtSecond))
        {
            textOverlap.color = Color.clear;
            foreach (var fader in faders)
            {
                fader.CrossFadeAlpha(1.0f, durationInSeconds - clearedAtSecond, false);
                fader.SendMessage("Hide");
            }
        }
        else if (Passes(attackAtSecond - 0.5f)) // Attacks before black is totally gone
        {
            outlinesGO.SetActive(false);
            logo.color = Color.white;

            foreach (var fader in faders)
            {
                fader.CrossFadeAlpha(0.0f, 0.2f, false);
            }

            foreach (var shape in shapes)
            {
                shape.StartAnimating();
            }
            brightness.CrossFadeAlpha(0.0f, 1.0f, false);
        }
        else if (Passes(kickAtSecond - 0.5f)) // Starts fading 0.5 seconds early.
        {
            sparkle.Play();
        }
        else if (Passes(0.0f))
        {
            outlinesGO.SetActive(true);
            source.Play();
        }

        timer += Time.deltaTime;
        if (timer < clearedAtSecond)
        {
            // Keep in scale for Kick. Attack then fades it back out.
            float textAlpha = Mathf.Clamp01(timer / kickAtSecond);

            // With the defaults, the text fades in to full at 1.245 s and holds. From 1.609 s it
            // falls to zero over 0.1 s, and Color.Lerp clamps the negative values after that to
            // clear.
            if (timer >= attackAtSecond)
            {
                // Attack fade-out alpha.
                textAlpha = 1.0f - ((timer - attackAtSecond) / 0.1f);
            }

            textOverlap.color = Color.Lerp(Color.clear, Color.white, textAlpha);
        }

        if (debugTimer)
            debugTimer.text = timer.ToString();
    }
}
