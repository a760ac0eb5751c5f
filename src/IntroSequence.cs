using UnityEngine;

/// <summary>
/// The first-run introduction before the tutorial levels: when the object is switched on, its
/// steps (speech panels) show one after another, each for secondsPerStep of unscaled time or until
/// the player clicks. The frame after the last step, OnIntroComplete is called once.
/// </summary>
public class IntroSequence : MonoBehaviour
{
    public System.Action OnIntroComplete;
    [SerializeField]
    private GameObject[] steps = new GameObject[0];
    public float secondsPerStep = 3f;

    private int step;
    private float timer;

    private void OnEnable()
    {
        ShowStep(0);
    }

    private void Update()
    {
        if (step > steps.Length)
        {
            return;
        }
        timer += Time.unscaledDeltaTime;
        if (step == steps.Length)
        {
            step++;
            if (OnIntroComplete != null)
            {
                OnIntroComplete();
            }
        }
        else if (timer >= secondsPerStep || Input.GetMouseButtonDown(0))
        {
            ShowStep(step + 1);
        }
    }

    private void ShowStep(int next)
    {
        step = next;
        timer = 0f;
        for (int i = 0; i < steps.Length; i++)
        {
            steps[i].SetActive(i == step);
        }
    }
}
