/*
 * Each time it is enabled, shows a random sprite from possibleSprites, falling back to this
 * object's SpriteRenderer.
 */
using UnityEngine;

public class JunkRandomizer : MonoBehaviour {
	
	public SpriteRenderer rend;
	public Sprite[] possibleSprites = new Sprite[0];
	
	void OnEnable()
	{
		if(rend == null)
			rend = GetComponent<SpriteRenderer>();
		// Random.Range with integers excludes its maximum, so the index always falls within the
		// array.
		if(rend != null && possibleSprites.Length > 0)
			rend.sprite = possibleSprites[Random.Range(0,possibleSprites.Length)];
	}
}
