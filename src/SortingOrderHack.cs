/*
 * Each time it is enabled, sets this object's Renderer sorting layer and order.
 */
using UnityEngine;

public class SortingOrderHack : MonoBehaviour {
	public int order;
    [SerializeField]
    public string layerToUse = "Image Background";
	
	void OnEnable() {
		var renderer = GetComponent<Renderer> ();
		renderer.sortingLayerName = layerToUse; 
		renderer.sortingOrder = order;
	}
}
