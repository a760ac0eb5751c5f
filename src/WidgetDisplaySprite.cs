/*
 * Shows the sprite for a named widget on a SpriteRenderer. When the widget name changes, it
 * resolves the prefab, falling back to a debug placeholder or the junk widget. It then applies the
 * prefab sprite's "_WD" variant or the plain sprite and copies the sorting layer from the next
 * sibling. Disabling clears the sprite.
 */
using UnityEngine;

public class WidgetDisplaySprite : MonoBehaviour
{
	[SerializeField] protected SpriteRenderer spriteRend;
	/// <summary>
	/// Fetched from this GameObject on first access when it is not assigned.
	/// </summary>
	public SpriteRenderer SpriteRend
	{
		get 
		{ 
			if( spriteRend == null )
				spriteRend = GetComponent<SpriteRenderer>();
			
			return spriteRend; 
		}
	}

	private void OnDisable()
	{
		if( SpriteRend != null )
			SpriteRend.sprite = null;
	}

	private void OnWidgetToStoreChanged( string newWidget )
	{	
		// An empty or null name clears the sprite and stops.
		if ( string.IsNullOrEmpty( newWidget ) )
		{
			if( SpriteRend != null )
				SpriteRend.sprite = null;

			return;
		}

		GameObject WidgetPrefab = ResourceManager.Get().FindPrefab<GameObject>( newWidget );
		if ( WidgetPrefab == null )
		{
			int placeholderID = GameStateManager.Get( false ).GetPlaceholderWidgetFor( newWidget, true );
			// Debug builds with a placeholder index take the sprite from the placeholder prefab
			// and return early, skipping the sorting layer copy; all other cases use the junk
			// widget.
			if ( Debug.isDebugBuild && placeholderID >= 0 )
			{
				Debug.LogWarning( gameObject.name + " was unable to get prefab " + newWidget + " from the ResourceManager.  Using PlaceHolder " + placeholderID );
				WidgetPrefab = ResourceManager.Get().FindPrefab<GameObject>( "DEBUG_PlaceholderWidget" );
				PlaceholderWidget Placeholder = WidgetPrefab.GetComponent<PlaceholderWidget>();
				SpriteRend.sprite = Placeholder.Sprites[placeholderID];
				return;
			}
			else
			{
				Debug.LogWarning( gameObject.name + " was unable to get prefab " + newWidget + " from the ResourceManager.  Defaulting to JUNK" );
				WidgetPrefab = ResourceManager.Get().FindPrefab<GameObject>( GameStateManager.Get( false ).JunkWidget );
			}
		}

		Conveyable widget = WidgetPrefab.GetComponent<Conveyable>();
		// Prefers the "_WD" sprite named after the widget's own sprite, then the plain name; if
		// both fail, the sprite is cleared.
		if ( !WidgetBuilder.Get().ApplySpriteToRenderer( SpriteRend, widget.MySprite.sprite.name + "_WD" ) )
		{
			GameStateManager.LogWarning( "Couldn't find a WidgetDisplay for level " + GameStateManager.Get(false).LevelID + "!  Defaulting to sprite " + widget.MySprite.sprite.name, null );
			if ( !WidgetBuilder.Get().ApplySpriteToRenderer( SpriteRend, widget.MySprite.sprite.name ) )
			{	
				GameStateManager.LogError( "Fallback sprite \"" + widget.MySprite.sprite.name + "\" not found!", null );
				SpriteRend.sprite = null;
			}
		}
	
		//sorting layer hackz
		if( SpriteRend.transform.parent.childCount > 1 )
		{
			// The index wraps with modulo, so the last of three children reads from child 0.
			int nextIdx = (SpriteRend.transform.GetSiblingIndex()+1);
			var nextTransform = SpriteRend.transform.parent.GetChild( nextIdx % SpriteRend.transform.parent.childCount );
			SpriteRenderer nextSprite = nextTransform.GetComponent<SpriteRenderer>();
			if(nextSprite)
			{
				SpriteRend.sortingLayerID = nextSprite.sortingLayerID;
			}
		}
		
	}
}
