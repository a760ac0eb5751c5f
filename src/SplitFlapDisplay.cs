/*
 * Shows strings on a row of SplitFlapDigit components and tints them by changing the material held
 * by digits[0]. Digits that share that material change with it. SetString sets all digits at once.
 * SetStringScattered runs a coroutine that sets the digits of each message in random order, waits
 * until every digit has settled, then moves to the next message. Starting a new scatter or colour
 * fade stops the one already running, so only one of each is active at a time. All of these
 * coroutines wait while Time.timeScale is zero or below.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplitFlapDisplay : MonoBehaviour
{
    public string msg = string.Empty;
    public bool assignMsg = false;
    public bool assignMsgRando = false;
	private float timeout = 0;
	public Text titleText = null;
    public Stamp stamp = null;
    public RectTransform digitsXform = null;
    public Transform digitsScaler = null;
    [SerializeField] 
	private SplitFlapDigit[] digits = { };	
	
    private Color targetColor = Color.black;
    private Coroutine colorCoroutine = null;
    private Coroutine displayCoroutine = null;
	
    public void SetString(string msg)
	{
		int iter = 0;
		// Characters that fit use ForceNextChar and arrive in a single flip; digits beyond the
		// message step towards blank one flip at a time.
		for (iter = 0; iter < Mathf.Min(msg.Length, digits.Length); ++iter)
		{
			digits[iter].ForceNextChar(msg[iter]);
		}
		for(; iter < digits.Length; ++iter)
		{
			digits[iter].Character = ' ';
		}
	}

    public void SetColor(Color color, bool force = false)
    {
        if(color == targetColor && force == false)
        {
            return;
        }

        targetColor = color;
        if(colorCoroutine != null)
        {
            StopCoroutine(colorCoroutine);
        }

        // A forced colour is applied at once, and any fade already running has been stopped above,
        // so it cannot overwrite the colour later.
        if (force)
        {
            digits[0].matToUse.color = color;
        }
        else
        {
            colorCoroutine = StartCoroutine(ColorSwap(color));
        }
    }

    private IEnumerator ColorSwap(Color newColor)
    {
        Color prevColor = digits[0].matToUse.color;
        // The start time is randomly up to 0.2 s below zero, and the clamp holds t at 0 meanwhile,
        // so each fade begins after a short random delay.
        float timer = UnityEngine.Random.Range(-.2f, 0.0f);
        do
        {
            var t = Ease.BounceEaseOut(Mathf.Clamp01(timer / 0.5f), 0, 1, 1);
            digits[0].matToUse.color = Color.LerpUnclamped(prevColor, newColor, t);
            timer += Time.deltaTime;
            yield return 0;
        }
        while(timer < 0.5f);
        digits[0].matToUse.color = newColor;
        yield return 0;
    }

    public void SetStringScattered(params string[] messages)
	{
        if(displayCoroutine != null)
        {
            StopCoroutine(displayCoroutine);
        }

		displayCoroutine = StartCoroutine(ScatterSetThread(messages));
	}

	protected IEnumerator ScatterSetThread(params string[] messages)
	{
		string msg = string.Empty;
		WaitForSeconds pause = new WaitForSeconds(0.1f);
		for (int stringIter = 0; stringIter < messages.Length;)
		{
            while (Time.timeScale <= 0)
            {
                yield return 0;
            }

            msg = messages[stringIter];
			int msgLen = Mathf.Min(msg.Length, digits.Length);
			for (int iter = msgLen; iter < digits.Length; ++iter)
			{
				digits[iter].Character = ' ';
			}
            // The hit list covers the whole message, but only indices below msgLen, the length
            // clipped to the digit count, are ever picked.
            bool[] hitlist = new bool[msg.Length];
            for (int gridIter = 0; gridIter < hitlist.Length; ++gridIter)
            {
                    hitlist[gridIter] = false;
            }
			int rando = 0;
			var delay = new WaitForSeconds(0.005f);
			while(msgLen > 0)
			{
                while (Time.timeScale <= 0)
                {
                    yield return 0;
                }

                // If k digits are still unset, rando is drawn from 0 to k-2. The loop below then
                // takes the rando-th unset index counting from 1, and both 0 and 1 take the first.
                // This keeps every pick in range and sets each index exactly once.
                rando = UnityEngine.Random.Range(0, --msgLen);
				int choice = -1;
				do
				{
					do
					{
						choice++;

					} while (hitlist[choice] == true);
					--rando;

				} while (rando > 0);

				hitlist[choice] = true;
				digits[choice].Character = msg[choice];
				yield return delay;
			}
			
			bool isDone = true;
			do
			{
                while (Time.timeScale <= 0)
                {
                    yield return 0;
                }

                // Digits are polled every 0.1 s until all report IsDone, so the next message
                // starts only after the current one has fully settled.
                yield return pause;
				isDone = true;
				for (int iter = 0; iter < digits.Length; ++iter)
				{
					isDone &= digits[iter].IsDone();
				}
			}while(isDone == false);

			// The extra pause comes between messages, not after the last one.
			if (stringIter + 1 < messages.Length)
			{
				yield return pause;
			}

            ++stringIter;
		}
	}

	public void AssignRandomThenMessage(params string[] messages)
	{
		string msg = string.Empty;
		var validChars = "0123456789";
		// The random lead-in has one random digit per display digit and is shown before the given
		// messages.
		for (int iter = 0; iter < digits.Length; ++iter)
		{
			msg += validChars[UnityEngine.Random.Range(0, validChars.Length)];
		}

		string[] msgs = new string[messages.Length + 1];
		msgs[0] = msg;
		for (int iter = 0; iter < messages.Length; ++iter)
		{
			msgs[iter + 1] = messages[iter];
		}
		SetStringScattered(msgs);
	}

	void Update()
	{
        if (assignMsgRando)
		{
			if(timeout <= 0)
			{
				// Adding 1 to timeout restarts a random-only scatter about once a second while
				// assignMsgRando is set. Each restart replaces the previous scatter.
				AssignRandomThenMessage();
				timeout++;
			}
			else
			{
				timeout -= Time.deltaTime;
			}
		}
        else if (assignMsg)
        {
            SetStringScattered(msg);
            assignMsg = false;
        }
    }

    public void Init(string newTitle)
    {
        if(titleText != null)
        {
            titleText.text = newTitle;
        }

        if(stamp != null)
        {
            stamp.Init();
        }
    }

}
