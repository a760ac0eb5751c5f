/*
 * Runs two shipment boards, each a SplitFlapDisplay showing a shipped count against a terminal's
 * quota. Init binds terminals and resets the counts. Increment, Decrement and Touch refresh one
 * board. Show and Hide only set a direction, and Update then slides each bound board in or out
 * using unscaled time, so the slide also moves while the game is paused. The object turns itself
 * off once every bound board has finished sliding out.
 */
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplitFlapShippables : MonoBehaviour
{
	public Camera cameraTarget;
	public SplitFlapDisplay[] displayShippables = new SplitFlapDisplay[2];
	protected Terminal[] terminals = new Terminal[2];
	protected int[] shipCount = new int[2];
	protected float[] positionLerp = new float[2];

	public Vector3[] startPositions = new Vector3[2];
	public Vector3[] endPositions = new Vector3[2];

	public float animTime = 1.5f;
	public float direction = -1.0f;

    private readonly Color badColor = new Color(0.65f, 0.0f, 0.0f);
    private readonly Color goodColor = new Color(0.0f, 0.65f, 0.0f);
    private readonly Color neutralColor = new Color(0.65f, 0.65f, 0.65f);

    public void IncrementShippable(int idx)
	{
		// idx must lie inside the terminals and shipCount arrays; only boards with a bound
		// terminal change.
		if(terminals[idx] != null && idx < displayShippables.Length)
		{
			shipCount[idx]++;
			UpdateShippableDisplays(idx);
		}
	}

	public void DecrementShippable(int idx)
	{
		if (terminals[idx] != null && idx < displayShippables.Length)
		{
			shipCount[idx]--;
			UpdateShippableDisplays(idx);
		}
	}

	public void TouchShippable(int idx)
	{
		if (terminals[idx] != null && idx < displayShippables.Length)
		{
			UpdateShippableDisplays(idx);
		}
	}

	protected void UpdateShippableDisplays(int idx)
	{
        if (terminals[idx] != null)
        {
            // Red means a negative count, or a running results countdown while still below quota.
            // Green means the quota is met, and grey covers the rest.
            if (shipCount[idx] < 0 || (GameStates.IGResults.Get().IsCountingDown() && shipCount[idx] < terminals[idx].quota))
            {
                displayShippables[idx].SetColor(badColor);
            }
            else
            if (shipCount[idx] >= terminals[idx].quota)
            {
                displayShippables[idx].SetColor(goodColor);
            }
            else
            {
                displayShippables[idx].SetColor(neutralColor);
            }
            // The count is clamped at zero and both numbers are padded to two digits, so 7 of 12
            // shows "07/12". PadLeft never shortens, so a count of 100 makes a longer string, and
            // SetString drops characters past the digit count.
            displayShippables[idx].SetString((Mathf.Max(shipCount[idx], 0)).ToString().PadLeft(2, '0') + "/" + terminals[idx].quota.ToString().PadLeft(2, '0'));
        }
        else
        {
            displayShippables[idx].SetColor(neutralColor);
            displayShippables[idx].SetString("00/00");
        }
	}

	public void Init(params Terminal[] initParams)
	{
        gameObject.SetActive(true);
		// The panel is placed at the main camera's orthographic size on the y axis.
		transform.localPosition = (Vector3.up) * Camera.main.orthographicSize;
		for (int iter = 0; iter < displayShippables.Length; ++iter)
		{
			shipCount[iter] = 0;
            // This refresh still sees the previous binding. The forced grey right after stops any
            // colour fade it started and sets grey at once.
            UpdateShippableDisplays(iter);
            displayShippables[iter].transform.localPosition = startPositions[iter];
            displayShippables[iter].SetColor(neutralColor, true);

            if (iter < initParams.Length && initParams[iter] != null)
            {
                terminals[iter] = initParams[iter];
                displayShippables[iter].SetStringScattered("00/" + terminals[iter].quota.ToString().PadLeft(2, '0'));
                displayShippables[iter].Init(terminals[iter].GetPrettyName());
            }
            else
            {
                terminals[iter] = null;
                displayShippables[iter].SetString("00/00");
                displayShippables[iter].Init(string.Empty);
            }
            // Resetting to 0 puts every board at its start position. If Show is not called, the
            // default hiding direction pushes this below zero on the first Update, and the next
            // Update switches the object off.
            positionLerp[iter] = 0f;
		}
	}

	public void ShowStamps(params bool[] successes)
	{
		for (int iter = 0; iter < displayShippables.Length; ++iter)
		{
			// Boards with no matching entry, or a false one, get the bad stamp.
			if(successes.Length > iter && successes[iter])
			{
				displayShippables[iter].stamp.GoodJob();
			}
			else
			{
				displayShippables[iter].stamp.BadJob();
			}
		}
	}

	private void HideStamps()
	{
		for (int iter = 0; iter < displayShippables.Length; ++iter)
		{
			displayShippables[iter].stamp.Hide();
		}
	}

	public void Show()
	{
		direction = 1f;
	}

	public void Hide()
	{
		direction = -1f;
	}

	private void Update()
	{
        // Deactivation happens only while hiding, and only when no bound board moved this frame.
        // Unbound boards never hold it open.
        bool willDeactivate = direction < 0.0f;
        for (int iter = 0; iter < displayShippables.Length; ++iter)
        {
            if (terminals[iter] == null)
            {
                continue;
            }

            // A board is finished once its progress passes animTime when showing, or falls below 0
            // when hiding.
            if (direction > 0.0f ? positionLerp[iter] > animTime : positionLerp[iter] < 0.0f)
            {
                continue;
            }
            else
            {
                willDeactivate = false;
            }
            // When hiding, progress runs back from wherever showing left it, so the eased position
            // retraces the path towards the start.
            positionLerp[iter] += Time.unscaledDeltaTime * direction;

            if (direction > 0.0f)
            {
                displayShippables[iter].transform.localPosition = Vector3.LerpUnclamped(startPositions[iter], endPositions[iter], Ease.ElasticEaseOut(Mathf.Clamp01(positionLerp[iter] / animTime), 0, 1, 1));
            }
            else
            {
                displayShippables[iter].transform.localPosition = Vector3.LerpUnclamped(startPositions[iter], endPositions[iter], Ease.CircEaseIn(Mathf.Clamp01(positionLerp[iter] / animTime), 0, 1, 1));
            }
        }

        if (willDeactivate == true)
        {
            gameObject.SetActive(false);
        }
	}
}
