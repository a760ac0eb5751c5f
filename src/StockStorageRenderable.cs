/*
 * Mirrors a StockStorage's state on its cell's sprites. A stock-change callback, registered in
 * OnEnable and removed in OnDisable, sets the lights frame to the count and refreshes the frames
 * of the other renderables. Update fades the display sprite's grey level up toward full while
 * stock is held and back down when the storage is empty.
 */
using UnityEngine;

[RequireComponent( typeof( StockStorage ) )]
public class StockStorageRenderable : MonoBehaviour
{
	[SerializeField] protected StockStorage stockLogic;
	/// <summary>
	/// Filled on first use; OnEnable reads it before any Update, so Update can use the field
	/// directly.
	/// </summary>
	public StockStorage StockLogic { get { if( stockLogic == null ) stockLogic = GetComponent<StockStorage>(); return stockLogic; } }

	public OgmoRenderable lightsRend;
	public WidgetDisplaySprite displaySprite;


	public Vector2 saturationRange = new Vector2( 0.25f, 1.0f );
	public float saturationDuration = 0.15f;

	private float timer; // 0 -> saturationDuration
	private Color cachedColor = new Color( 0.0f, 0.0f, 0.0f, 1.0f );


	private void OnStockChanged( int newCount )
	{
		// Out-of-range counts are logged only in debug builds; the clamp below applies either way,
		// so a count of 7 shows frame 5.
		if ( Debug.isDebugBuild && ( newCount < 0 || newCount > 5 ) )
		{
			GameStateManager.LogError( "[StockStorageRenderable::OnStockChanged] - attempting to set new count to unaccepted amount: " + newCount, gameObject );
		}

		// The lights renderable is set up lazily, on the first change after the storage has a
		// cell.
		if ( lightsRend.Cell == null && StockLogic.Cell != null )
		{
			lightsRend.Init( StockLogic.Cell );
			lightsRend.ActiveSprite = (int)BinMode.BIN;
		}
		
		lightsRend.Frame = Mathf.Clamp( newCount, 0, 5 );

        OnToggled(true);
	}

    private void OnToggled( bool _enabled)
    {
        // Interactable storages use frames 0 and 1, others 2 and 3; the lights renderable is
        // skipped so its count frame stays.
        OgmoRenderable.FrameEnum frame = _enabled ? OgmoRenderable.FrameEnum.FRAME0 : OgmoRenderable.FrameEnum.FRAME1;

        if(! StockLogic.Interactable)
        {
            if (_enabled)
                frame = OgmoRenderable.FrameEnum.FRAME2;
            else
                frame = OgmoRenderable.FrameEnum.FRAME3;
        }

        for ( int i = 0; i < StockLogic.Cell.renderables.Count; ++i )
        {
            if ( StockLogic.Cell.renderables[i] != lightsRend )
            {
                StockLogic.Cell.renderables[i].SetFrameMessage((int) frame);
            }
        }
    }

	private void OnEnable()
	{
		StockLogic.RegisterOnStockChanged( OnStockChanged );
        timer = 0;
	}

	private void OnDisable()
	{
		StockLogic.UnregisterOnStockChanged( OnStockChanged );
        timer = 0;
	}

	private void Update()
	{
		// The zero-duration check keeps timer / saturationDuration from dividing by zero.
		if ( displaySprite == null || displaySprite.SpriteRend == null || Mathf.Approximately( saturationDuration, 0f ) )
			return;

		bool inColor = stockLogic.Count > 0;

		// The timer moves up or down by the frame time and is clamped. With range (0.25, 1) and
		// duration 0.15, a timer of 0.075 gives a grey value of 0.625.
		timer = Mathf.Clamp( ( timer + ( inColor ? Time.deltaTime : -Time.deltaTime ) ), 0f, saturationDuration );

		float value = Mathf.Lerp( saturationRange.x, saturationRange.y, timer / saturationDuration );

		cachedColor.r = value;
		cachedColor.g = value;
		cachedColor.b = value;
		displaySprite.SpriteRend.color = cachedColor;
	}
}
