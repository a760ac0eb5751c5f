/*
 * Fades in a continue prompt while the cutscene manager is ready for the next page and no click or
 * touch arrives; any such input, or a not-ready frame, restarts the wait and hides the prompt
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClickContinueTip : MonoBehaviour
{
    public Text target;

    public GameStates.FECutscene cutsceneState;

    public float delay    = 2.5f;
    public float duration = 1.5f;

    private float timer = 0f;

    private Color cachedColor = new Color( 1, 1, 1, 0 );

    void OnEnable()
    {
        timer = 0;
        cachedColor = new Color( 1, 1, 1, 0 );
        target.color = cachedColor;
    }

    void Update()
    {
        if( target == null || cutsceneState == null || cutsceneState.CSM == null )
        {
            return;
        }

        if( cutsceneState.CSM.ReadyForNextPage() && !Input.GetMouseButtonDown( 0 ) && Input.touchCount <= 0 )
        {
            timer += Time.deltaTime;
        }
        else
        {
            timer = 0;
        }

        // Example: delay 2.5, duration 1.5 and timer 3.25 give alpha 0.5; any timer below 2.5
        // clamps to 0.
        cachedColor.a = Mathf.Clamp01( ( timer - delay ) / duration );
        target.color = cachedColor;
    }
}
