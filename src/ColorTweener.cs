/*
 * Blends a Graphic between two colours through a chosen easing curve on unscaled time, either
 * once, looping from the start, or back and forth.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( Graphic ) )]
public class ColorTweener : MonoBehaviour
{
    public Graphic target;

    public Color fromColor = Color.black;
    public Color toColor = Color.white;

    public float  duration   = 5f;
    public Ease.EaseTypes    easeFunc   = Ease.EaseTypes.QuadEaseIn;

    public enum TweenType
    {
        OneShot,
        Repeat,
        PingPong
    }

    public TweenType   type = TweenType.Repeat;

    private float timer = 0f;

    void OnEnable()
    {
        timer = 0;
        // Shows the curve's value at 0 as soon as the component is enabled.
        target.color = Color.Lerp( fromColor, toColor, Ease.EnumToFunc( easeFunc )( 0, 0, 1, 1 ) );
    }

    void Update()
    {
        timer += Time.unscaledDeltaTime;
        float _t = timer / duration;

        if( type == TweenType.OneShot )
        {
            if( timer >= duration )
            {
                _t = 1;
            }
        }
        else
        {
            // A ping-pong cycle spans twice the duration; subtracting whole cycles keeps the timer
            // inside one cycle however long the frame was.
            while( timer > duration * ( type == TweenType.PingPong ? 2 : 1 ) )
            {
                timer -= duration * ( type == TweenType.PingPong ? 2 : 1 );
            }

            if( type == TweenType.Repeat )
            {
                _t = timer / duration;
            }
            else
            {
                // Example: duration 5 and timer 7 mirror to 3, so the curve gets 0.6.
                _t = Mathf.PingPong( timer, duration ) / duration;
            }
        }

        target.color = Color.Lerp( fromColor, toColor, Ease.EnumToFunc( easeFunc )( _t, 0, 1, 1 ) );
    }
}
