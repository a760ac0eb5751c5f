using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// The boss at the end of the results belt, who stamps the day's result. Each pose set holds the
/// idle, stamp-raised and stamp-down sprites; the cross set is used once a bad crate came up (or
/// the day was lost) until the results screen is shown again.
/// </summary>
public class BossPoses : MonoBehaviour
{
    [SerializeField]
    private Image image;
    [SerializeField]
    private Sprite[] goodSprites = new Sprite[3];
    [SerializeField]
    private Sprite[] badSprites = new Sprite[3];
    public float raiseTime = 0.3f;
    public float stampTime = 0.5f;

    private Sprite[] pose;

    private void OnEnable()
    {
        pose = goodSprites;
        image.sprite = pose[0];
    }

    public void SetBadSprites()
    {
        pose = badSprites;
        image.sprite = pose[0];
    }

    public IEnumerator StampSequenceThread()
    {
        image.sprite = pose[1];
        yield return new WaitForSeconds(raiseTime);
        image.sprite = pose[2];
        yield return new WaitForSeconds(stampTime);
        image.sprite = pose[0];
    }
}
