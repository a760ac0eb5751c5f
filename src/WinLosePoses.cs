using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hiro's pose on the results screen. The poses run from the least to the most: for a success, how
/// well the day went past quota (0 to 1); for a failure, how badly (failed crates over quota, 0 to 1).
/// </summary>
public class WinLosePoses : MonoBehaviour
{
    [SerializeField]
    private Image image;
    [SerializeField]
    private Sprite[] successPoses = new Sprite[0];
    [SerializeField]
    private Sprite[] failurePoses = new Sprite[0];

    public void ShowSuccess(float howWell)
    {
        Show(successPoses, howWell);
    }

    public void ShowFailure(float howWell)
    {
        Show(failurePoses, howWell);
    }

    private void Show(Sprite[] poses, float amount)
    {
        if (poses.Length > 0)
        {
            image.sprite = poses[Mathf.Clamp(Mathf.FloorToInt(amount * poses.Length), 0, poses.Length - 1)];
        }
        image.enabled = true;
    }
}
