/*
 * Opens the configured URL when OnClick is called.
 */
using UnityEngine;

public class Link : MonoBehaviour
{
	public string URL = "http://studio.example/factory/";

	public void OnClick()
	{
		Application.OpenURL( URL );
	}
}
