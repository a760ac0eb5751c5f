/*
 * Each frame, sets target's color to a random color, or the main camera's background color if
 * target is unset.
 */
using UnityEngine;

public class LOLFuckYou : MonoBehaviour
{
	public UnityEngine.UI.Graphic	target;

	void Update ()
	{
		if( target )
		{
			target.color = new Color( Random.value, Random.value, Random.value );
		}
		else
		{
			Camera.main.backgroundColor = new Color( Random.value, Random.value, Random.value );
		}
	}
}
