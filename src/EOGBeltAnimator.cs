using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The conveyor of the results screen. The level's crates wait hidden at the start of the belt;
/// Fire carries them one after another to the boss, where each is opened, and CoughItUp then
/// throws out the crates of the wrong widget, which makes the results' boss cross. Positions are
/// local to the crate belt.
/// </summary>
public class EOGBeltAnimator : MonoBehaviour
{
    public Vector3 crateStartPos = new Vector3(-800f, 0f, 0f);
    public Vector3 crateOpenPos = Vector3.zero;
    public float secondsPerCrate = 0.2f;
    public float coughInterval = 0.3f;

    private List<EOGCrate> crates = new List<EOGCrate>();

    public Vector3 GetCrateStartPos()
    {
        return crateStartPos;
    }

    public void ShowCrates(List<EOGCrate> crates)
    {
        this.crates = crates;
        for (int i = 0; i < crates.Count; i++)
        {
            crates[i].transform.localPosition = crateStartPos;
            crates[i].gameObject.SetActive(true);
        }
    }

    public IEnumerator Fire()
    {
        for (int i = 0; i < crates.Count; i++)
        {
            Transform crate = crates[i].transform;
            for (float t = 0f; t < secondsPerCrate; t += Time.deltaTime)
            {
                crate.localPosition = Vector3.Lerp(crateStartPos, crateOpenPos, t / secondsPerCrate);
                yield return null;
            }
            crate.localPosition = crateOpenPos;
            crates[i].Open();
        }
    }

    public IEnumerator CoughItUp()
    {
        for (int i = 0; i < crates.Count; i++)
        {
            if (!crates[i].Record.IsSuccess())
            {
                crates[i].Cough();
                if (IGResults.Get().bossPose != null)
                {
                    IGResults.Get().bossPose.SetBadSprites();
                }
                yield return new WaitForSeconds(coughInterval);
            }
        }
    }
}
