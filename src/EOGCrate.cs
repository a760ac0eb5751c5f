using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// A cardboard crate on the results belt, one for each widget shipped in the level (its Record).
/// The belt opens it in front of the boss, which counts it on the split-flap shippables
/// (IGResults.OnCrateOpen); a crate of the wrong widget is then coughed up and thrown off the belt,
/// which takes it off the count again (IGResults.OnCough).
/// </summary>
public class EOGCrate : PooledMonoBehaviour
{
    public IGResults.WidgetRecord Record;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Sprite closedSprite;
    [SerializeField]
    private Sprite openSprite;
    public float coughHeight = 60f;
    public float coughTime = 0.3f;

    public override void OnSpawn()
    {
        image.sprite = closedSprite;
    }

    public void Open()
    {
        image.sprite = openSprite;
        IGResults.Get().OnCrateOpen(this);
    }

    public void Cough()
    {
        IGResults.Get().OnCough(this);
        StartCoroutine(CoughThread());
    }

    /// <summary>
    /// Hops up and off the belt, then hides until the results recycle it.
    /// </summary>
    private IEnumerator CoughThread()
    {
        Vector3 start = transform.localPosition;
        for (float t = 0f; t < coughTime; t += Time.deltaTime)
        {
            transform.localPosition = start + new Vector3(t / coughTime * coughHeight, Mathf.Sin(t / coughTime * Mathf.PI) * coughHeight, 0f);
            yield return null;
        }
        gameObject.SetActive(false);
    }
}
