/*
 * Scales the attached RectTransform along one axis, height when IsHorizontal and width otherwise,
 * keeping the other axis at 1 and fetching the RectTransform on first use.
 */
using UnityEngine;

public class LetterboxResizer : MonoBehaviour 
{
	private RectTransform rect;

	public bool IsHorizontal = true; // The Letterbox is Either Horizontal or Vertical

	private void ResizeLetterboxWidth( float scalar )
	{
		if( IsHorizontal ) { return; }

		if( rect == null )
		{
			rect = this.GetComponent<RectTransform>();
		}
		rect.transform.localScale = new Vector3( scalar, 1.0f, 1.0f);
	}

	private void ResizeLetterboxHeight( float scalar )
	{
		if( !IsHorizontal ) { return; }

		if( rect == null )
		{
			rect = this.GetComponent<RectTransform>();
		}
		rect.transform.localScale = new Vector3( 1.0f, scalar, 1.0f);
	}




}
