/*
 * Shows a randomly picked good or bad stamp sprite that fades in over duration, with a grey
 * overlay at half the stamp's alpha. Hide fades the stamp out again. Init resets it to invisible
 * with a random tilt of 5 to 15 degrees in either direction. Update does the fading: a timer
 * counts up while showing and down while hiding, alpha is timer/duration, and the scale follows an
 * ease of that alpha.
 */
using FMOD;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Profiling;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System.Runtime.ExceptionServices;
using UnityEngine.Networking;
using UnityEngine.Assertions.Must;

public class Stamp : MonoBehaviour
{
    public Image target;
    public Image greyOut;
    public Sprite[] goodStamps = { };
    public Sprite[] badStamps = { };
    /// <summary>
    /// Both stamp colours start at alpha 0, so a new stamp begins transparent and Update brings it
    /// in.
    /// </summary>
    private readonly Color badColor = new Color(1, 0.2f, 0.2f, 0.0f);
    private readonly Color goodColor = new Color(0.2f, 1.0f, 0.2f, 0.0f);
    protected Color cachedGrey = new Color(0.0f, 0.0f, 0.0f, 0.0f);
    private float timer = 0;
	public float duration = 0.15f;
	public bool hiding = true;

	void Start()
    {
        if(target == null)
        {
            target = GetComponent<Image>();
        }
    }

    public void Init()
    {
        // With hiding set and the timer at 0, Update returns early and the stamp stays invisible
        // until GoodJob or BadJob.
        cachedGrey.a = 0.0f;
        greyOut.color = cachedGrey;
        target.sprite = null;
        target.color = new Color(1, 1, 1, 0.0f);
        target.rectTransform.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(5f, 15f) * (UnityEngine.Random.value > 0.5f ? 1 : -1));
        hiding = true;
        timer = 0f;
    }

    public void GoodJob()
    {
        // With no sprites configured, GoodJob, like BadJob, changes nothing.
        if(goodStamps.Length > 0)
        {
            target.sprite = goodStamps[UnityEngine.Random.Range(0, goodStamps.Length)];
            target.color = goodColor;
            hiding = false;
            timer = 0f;
        }
    }

    public void BadJob()
    {
		if (badStamps.Length > 0)
		{
            target.sprite = badStamps[UnityEngine.Random.Range(0, badStamps.Length)];
            target.color = badColor;
            hiding = false;
            timer = 0f;
        }
    }

	public void Hide()
	{
		hiding = true;
		// Fading out always starts from full alpha, even if the fade-in had not finished.
		timer = duration;
	}

    public bool IsHidden()
    {
        return (hiding && timer <= 0f);
    }

    void Update()
    {
        Color color = target.color;
        if (hiding && timer > 0f)
        {
            timer -= Time.deltaTime;
            color.a = Mathf.Clamp01(timer / duration);
        }
        else
        if (hiding == false && timer < duration)
        {
            timer += Time.deltaTime;
            color.a = Mathf.Clamp01(timer / duration);
        }
        else
        {
            // When nothing is fading, scale and colour are left as they are.
            return;
        }

        float ease = Ease.RandomEase(color.a, 0, 1, 1);
        // An ease of 0 gives scale 1.0 and an ease of 1 gives 0.7.
        target.rectTransform.localScale = Vector3.one * ((1f - ease) * 0.3f + 0.7f);
        target.color = color;

        cachedGrey.a = color.a * 0.5f;
        greyOut.color = cachedGrey;
    }
}
