/*
 * Scrolls a UI element sideways by rate widths per real second, starting from a random offset each
 * time it is enabled.
 */
using UnityEngine;

public class CloudDrift : MonoBehaviour
{
    public RectTransform target;
    public float rate = 1;

    protected Vector2 _cachedPos = Vector2.zero;

    void AddHorizontal( float x )
    {
        _cachedPos = target.anchoredPosition;
        // Wraps by the rect's width: width 200, x 190 and a step of 20 give 10.
        _cachedPos.x = ( _cachedPos.x + x * target.rect.width ) % target.rect.width;
        target.anchoredPosition = _cachedPos;
    }

	void OnEnable ()
    {
        AddHorizontal( Random.value );
    }
	
	void Update ()
    {
        if ( target == null )
        {
            return;
        }

        AddHorizontal( Time.unscaledDeltaTime * rate );
    }
}
