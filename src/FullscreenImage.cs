using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A level's full-screen background or foreground art. Each assigned sprite gets its own renderer
/// child, so several sprites on different sorting layers can stack; ClearSprite removes them all.
/// </summary>
public class FullscreenImage : MonoBehaviour
{
    private List<SpriteRenderer> layers = new List<SpriteRenderer>();

    /// <summary>
    /// An empty sorting layer keeps the renderer's default layer.
    /// </summary>
    public void AssignSprite(Sprite sprite, string sortingLayer)
    {
        SpriteRenderer layer = layers.Find(x => x.sprite == null);
        if (layer == null)
        {
            GameObject child = new GameObject(name + " Layer " + layers.Count);
            child.transform.SetParent(transform, false);
            layer = child.AddComponent<SpriteRenderer>();
            layers.Add(layer);
        }
        layer.sprite = sprite;
        if (!string.IsNullOrEmpty(sortingLayer))
        {
            layer.sortingLayerName = sortingLayer;
        }
        layer.enabled = true;
    }

    public void ClearSprite()
    {
        foreach (SpriteRenderer layer in layers)
        {
            layer.sprite = null;
            layer.enabled = false;
        }
    }
}
