/*
 * Draws a two-part progress bar: a quota section and a surplus section side by side, sized in Init
 * from the two maxima, plus one value image whose fill follows the combined count. SetCount stores
 * the counts. Each Update, a lazily built PID reads the shown fill and the target ratio and writes
 * the fill back. SetShippedMistakes shrinks the surplus fills by the mistake count, and the quota
 * backing once mistakes pass the surplus, and fires particles at the matching point. Init must run
 * before the counts mean anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class DoubleBar : MonoBehaviour
{
	struct Progress
	{
		public int maxCount;
		public int count;

		/// <summary>
		/// Count over maxCount, clamped to 0..1; 3 of 4 gives 0.75.
		/// </summary>
		public float Normalized()
		{
			return Mathf.Clamp01((float)count / (float)maxCount);
		}
	}

	public Image	quotaBacking = null;
	public Image	surplusBacking = null;
	public Image	quotaFiller = null;
	public Image	surplusFiller = null;
	public Image	valueImage = null;
	[SerializeField]
	protected TickManager	ticks = null;

	public RectTransform	particleXform = null;
	public ParticleSystem	particles = null;

	Progress	quotaProgress;
	Progress	surplusProgress;

	[SerializeField]
	PID.InitParams	fluidFillerParams = new PID.InitParams();

	private PID fluidFiller;
	/// <summary>
	/// The PID is built on first use, so the serialized fluidFillerParams are already in place; it
	/// is given the fill reader, the target reader and the fill writer.
	/// </summary>
	private PID FluidFiller { get { if(fluidFiller == null) { fluidFiller = new PID(fluidFillerParams, GetVisibleProgress, GetTargetProgress, SetVisibleProgress); } return fluidFiller; } }

	float GetVisibleProgress()
	{
		return valueImage.fillAmount;
	}

	float GetTargetProgress()
	{
		// Combined count over combined maximum: with quota 10 and surplus 5, SetCount(12) gives
		// (10 + 2) / 15 = 0.8.
		return (quotaProgress.count + surplusProgress.count) / (float)(quotaProgress.maxCount + surplusProgress.maxCount);
	}

	/// <summary>
	/// Until Init runs, quotaProgress.maxCount is 0 and every write is dropped; Init raises it to
	/// at least 1.
	/// </summary>
	void SetVisibleProgress(float value)
	{
		// If we don't have shippables to process, don't bother with the indicator.
		if(quotaProgress.maxCount == 0)
		{
			return;
		}

		valueImage.fillAmount = value;
	}

	protected int mistakes;

	protected bool IsValid()
	{
		return quotaFiller != null && surplusFiller != null && valueImage != null;
	}

	void Start ()
	{
		if(!IsValid())
		{
			GameStateManager.LogError("Unable to find Quota / Suprplus pivot for the double bar " + gameObject.name + "!  Disabling...");
			gameObject.SetActive(false);
		}
	}

	public void Init(int maxQuota, int maxSurplus)
	{
		if (!IsValid())
			return;

		mistakes = 0;

		// Quota is kept at least 1 so the split ratio below never divides by zero; surplus may be
		// 0, which gives the quota the whole bar.
		quotaProgress.maxCount = Mathf.Max(1, maxQuota);
		quotaProgress.count = 0;

		surplusProgress.maxCount = Mathf.Max(0, maxSurplus);
		surplusProgress.count = 0;

		// Both quota images end and both surplus images start at this ratio: quota 10 and surplus
		// 5 put the seam at 10 / 15 ≈ 0.667.
		float normQuota = Mathf.Clamp01((float)quotaProgress.maxCount / (float)(quotaProgress.maxCount + surplusProgress.maxCount));
		quotaFiller.rectTransform.anchorMax = new Vector2(normQuota, 1.0f);
		quotaBacking.rectTransform.anchorMax = new Vector2(normQuota, 1.0f);
		surplusFiller.rectTransform.anchorMin = new Vector2(normQuota, 0.0f);
		surplusBacking.rectTransform.anchorMin = new Vector2(normQuota, 0.0f);
		
		quotaFiller.fillAmount = 0.0f;
		quotaBacking.fillAmount = 1.0f;
		surplusFiller.fillAmount = 0.0f;
		surplusBacking.fillAmount = 1.0f;

		FluidFiller.Reset();

		if (ticks != null)
		{
			// One tick per item across both sections.
			ticks.SetTickCount(quotaProgress.maxCount + surplusProgress.maxCount);
		}
	}

	public void OnGameReset()
	{
		// Reuses the stored maxima, which Init has already clamped, and zeroes the counts and
		// mistakes.
		Init(quotaProgress.maxCount, surplusProgress.maxCount);
	}

	public void SetCount(int count)
	{
		quotaProgress.count = Mathf.Clamp(count, 0, quotaProgress.maxCount);
		// Only the overflow past the quota goes to surplus: with quota 10 and surplus 5, a count
		// of 12 yields 10 and 2, and a count of 20 yields 10 and 5.
		surplusProgress.count = Mathf.Clamp(count - quotaProgress.maxCount, 0, surplusProgress.maxCount);
	}

	public void SetShippedMistakes(int mistakes)
	{
		// Trigger particles.
		if (this.mistakes != mistakes && particleXform && particles)
		{
			// The particles sit at the share of items left after mistakes: 15 in all with 2
			// mistakes puts the pivot at 13 / 15 ≈ 0.867.
			float normPoint = ((float)(quotaProgress.maxCount + surplusProgress.maxCount - mistakes) / (float)(quotaProgress.maxCount + surplusProgress.maxCount));
			particleXform.pivot = new Vector2(normPoint, 0.5f);

			// Alter particle to compensate for mistakes and what we expect.
			if (particles.isPlaying == false)
			{
				ParticleSystem subPS = particles.subEmitters.GetSubEmitterSystem(0);
				ParticleSystem.MainModule psMain = subPS.main;

				// Green while mistakes plus surplus shipped still fit in the surplus allowance,
				// red once they exceed it; the color is changed only when the system isn't already
				// playing.
				psMain.startColor = (mistakes + surplusProgress.count <= surplusProgress.maxCount ? Color.green * 0.75f : Color.red * 0.5f);
			}

			particles.Play();
		}
		// Save off to prevent missing.
		this.mistakes = mistakes;

		// Calculations for new heights.
		float surplusNorm = (float)(surplusProgress.maxCount - this.mistakes) / (float)Mathf.Max(1, surplusProgress.maxCount);
		// With surplus 5, 2 mistakes fill both surplus images to 0.6. With 7 mistakes the ratio is
		// -0.4, which clamps to 0, and the check below then sets the quota backing to (10 - 7 + 5)
		// / 10 = 0.8, a value only Init resets.
		surplusFiller.fillAmount = Mathf.Clamp01(surplusNorm);
		surplusBacking.fillAmount = Mathf.Clamp01(surplusNorm);
		// We need to shrink the quota bar if we've eclipsed the surplus but we shipped more.
		if (surplusNorm < 0.0f) { quotaBacking.fillAmount = (float)(quotaProgress.maxCount - this.mistakes + surplusProgress.maxCount) / (float)(quotaProgress.maxCount); }
	}
	
	public void Update () {
		// Runs every frame so the PID can update the visible fill.
		FluidFiller.Compute();
	}
}
