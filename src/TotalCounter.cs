using UnityEngine;

/// <summary>
/// The results screen's total display (IGResults.totalCounter). The shipped counts are shown by the
/// split-flap shippables; this only marks the object.
/// </summary>
public class TotalCounter : MonoBehaviour
{
}
