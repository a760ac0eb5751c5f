using UnityEngine;

/// <summary>
/// Debug stand-in for a widget that has no prefab yet: it holds the sprites that widget displays
/// show in its place, indexed by GameStateManager.GetPlaceholderWidgetFor.
/// </summary>
public class PlaceholderWidget : PooledMonoBehaviour
{
    public Sprite[] Sprites = new Sprite[0];
}
