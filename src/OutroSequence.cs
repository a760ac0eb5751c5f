using UnityEngine;

/// <summary>
/// The first-run farewell after the tutorial levels: its steps play as an IntroSequence's do, and
/// OnOutroComplete is called once after the last.
/// </summary>
public class OutroSequence : IntroSequence
{
    public System.Action OnOutroComplete { get { return OnIntroComplete; } set { OnIntroComplete = value; } }
}
