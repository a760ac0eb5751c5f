/*
 * On start, also in the editor, moves baseRenderer to the named sorting layer when both are set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RendererShuffler : MonoBehaviour {
	public Renderer baseRenderer;
	public string useThisLayer = string.Empty;
	void Start () {
		if( !string.IsNullOrEmpty(useThisLayer) && baseRenderer != null ) {
			baseRenderer.sortingLayerName = useThisLayer;
		}
	}
}
