/*
 * Drives conveyor-belt tile frames from a per-cell metronome beat. The frame comes from the total
 * blended beats, and the frame order is flipped when the cell or a neighbour has the North or East
 * direction. Init registers the beat and decides from the sprite renderer's sorting layer whether
 * the belt animation runs; OnDisable unregisters the beat. On a mistake, the squish pivot is
 * pushed by a cosine of the cell's grid position and the ticker's remaining time.
 * UpdateAnimOccasion puts the pivot back once the occasion leaves Mistake.
 */
using UnityEngine;

public class BeltRenderable : OgmoRenderable
{
    /// <summary>
    /// Sprites 0–7, 13 and 15–17 count as horizontal. This set never overlaps the vertical 9–11, so
    /// at most one axis of the mistake wobble is nonzero.
    /// </summary>
    protected bool IsBeltRenderableHoriz()
    {
        return ActiveSprite >= 0 && ActiveSprite <= 7 || ActiveSprite == 13 || ActiveSprite >= 15 && ActiveSprite <= 17;
    }

	/// <summary>
	/// Edge pieces 0 and 2 are also horizontal, but UpdateAnim takes their direction from a
	/// neighbour rather than from the cell itself.
	/// </summary>
	protected bool IsBeltRenderableEdge()
    {
        return ActiveSprite == 0 || ActiveSprite == 2;
    }

    protected bool IsBeltRenderableVert()
    {
        return ActiveSprite >= 9 && ActiveSprite <= 11;
    }

    /// <summary>
    /// UpdateAnim takes a modulo by this, so the active definition needs at least one sprite.
    /// </summary>
    public int NumFrames { get { return spriteDefs[ ActiveSprite ].sprites.Length; } }

    [SerializeField][ShowOnly]
    private float animTimer = 0f;

    /// <summary>
    /// At 1, the full frame cycle plays once per beat.
    /// </summary>
    [Range(0.01f, 5f)]
    public float animMultiplyer = 1f;
	/// <summary>
	/// Created once and reused across Init calls, so the OnRegister handler is attached only once.
	/// </summary>
	private Metronome.Beat myBeat = null;
	public bool enableBeltAnim = false;
    public override void Init( LogicCell _cell)
    {
        if ( myBeat == null )
        {
            myBeat = new Metronome.Beat( "BeltRenderable::(" + _cell.X + "," + _cell.Y + ")" );
            myBeat.OnRegister += OnRegisterComplete;
        }
        // Registration is repeated on every Init because OnDisable unregisters the beat.
        myBeat.RegisterWithMetronome();
		// Only renderers on a sorting layer whose name starts with "Belt" animate.
		enableBeltAnim = SpriteRend.sortingLayerName.StartsWith( "Belt" );

        base.Init( _cell );
    }

    public void OnRegisterComplete( Metronome ticker )
    {
        myBeat.Reset();
    }

    public override void OnDisable()
    {
        if ( myBeat != null )
            myBeat.UnregisterWithMetronome();

        base.OnDisable();
    }

    /// <summary>
    /// The frame is driven by the beat in UpdateAnim, so external frame messages are ignored.
    /// </summary>
    public override void SetFrameMessage( int frame ) {}
    public override void SetAllFramesMessage( int frame ) {}

    protected virtual void updateInput( InputManager.GameInput input )
    {
        if ( input.state == InputManager.GameInput.eInputState.TRIGGERED )
        {
            Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.Tink);
        }
    }

    protected override void UpdateAnim()
    {
        base.UpdateAnim();

		if ( enableBeltAnim == false || GameStateManager.IsInGameRunning() == false )
			return;

        int oldFrame = Frame;

        // With 2.5 blended beats, 4 frames and a multiplier of 1, animTimer is 10, which gives
        // frame 10 % 4 = 2.
        animTimer = myBeat.GetTotalBlendedBeats() * NumFrames * animMultiplyer;

        int onFrame = Mathf.FloorToInt( animTimer ) % NumFrames;
        bool playReverse = false;

        // A vertical belt reverses if the cell has North. If the cell has neither North nor South,
        // it reverses when the south or north neighbour has North.
        if ( IsBeltRenderableVert() )
        {
            // check if we should be reversed
            if ( cell.HasDirection( LogicCell.DirectionEnum.North ) )
            {
                playReverse = true;
            }
            else if ( cell.HasDirection( LogicCell.DirectionEnum.South ) == false )
            {
                LogicCell southNeighbour = cell.GetNeighbour( LogicCell.DirectionEnum.South );
                if ( southNeighbour != null && southNeighbour.HasDirection( LogicCell.DirectionEnum.North ) )
                {
                    playReverse = true;
                }
                else
                {
                    LogicCell northNeighbour = cell.GetNeighbour( LogicCell.DirectionEnum.North );
                    playReverse = northNeighbour != null && northNeighbour.HasDirection( LogicCell.DirectionEnum.North );
                }
            }
        }
        else if ( IsBeltRenderableHoriz() )
        {
            if ( IsBeltRenderableEdge() )
            {
                // Sprite 0 follows whether the east neighbour has East, and sprite 2 follows
                // whether the west neighbour has East. A missing neighbour leaves forward play.
                if ( ActiveSprite == 0)
                {
                    LogicCell eastCell = cell.GetNeighbour( LogicCell.DirectionEnum.East );
                    if ( eastCell != null )
                        playReverse = eastCell.HasDirection( LogicCell.DirectionEnum.East );
                } else
                {
                    LogicCell westCell = cell.GetNeighbour( LogicCell.DirectionEnum.West );
                    if ( westCell != null )
                        playReverse = westCell.HasDirection( LogicCell.DirectionEnum.East );
                }
            }
            else
            {
                playReverse = cell.HasDirection( LogicCell.DirectionEnum.East );
            }
        }


        if ( playReverse )
        {
            // Mirrors the index, so frame 2 of 4 becomes 1.
            onFrame = NumFrames - onFrame - 1;
        }

        // Frame is assigned only on change, and only within 0..NumFrames-1.
        if ( oldFrame != onFrame )
        {
            if ( onFrame < 0 || onFrame >= NumFrames )
                GameStateManager.LogError( "[BeltRenderable::UpdateAnim] - onFrame is set from " + oldFrame + " -> " + onFrame + " which is peculiar when numFrames == " + NumFrames + ".", gameObject );
            else
                Frame = onFrame;
        }
    }

    protected override void HandleDefaultMistakeAnim() {
        mistakeTrans = Vector2.zero;

        if ( MistakeMagnitude <= 0f )
        {
            CurrentOccasion = TweenDefinition.OccasionEnum.Idle;
        }
        else
        {
            // The magnitude is scaled into 0–1 by MistakeDecay. For example, a magnitude of 0.5
            // with a decay of 2 gives a quarter of the full wobble.
            float magNorm = Mathf.Clamp01( MistakeMagnitude / GameStateManager.Get( false ).MistakeDecay );

            float yTrans = 0;
            if ( IsBeltRenderableVert() )
            {
                // The phase adds the cell's row fraction to the remaining time, so cells in
                // different rows swing out of step. The amplitude is up to 0.3.
                yTrans = (float)Cell.Y / Cell.MyPlayfield.GetLength( 1 ) + ticker.GetRemainingTime();
                yTrans = Mathf.Lerp( 0f, Mathf.Cos( yTrans * Mathf.PI * 2f ) * 0.3f, magNorm );
            }

            float xTrans = 0;
            if ( IsBeltRenderableHoriz() )
            {
                // Horizontal pieces use the column fraction, run at twice the time rate, and have
                // an amplitude of up to 0.25.
                xTrans = (float)Cell.X / Cell.MyPlayfield.GetLength( 0 ) + ticker.GetRemainingTime() * 2;
                xTrans = Mathf.Lerp( 0f, Mathf.Cos( xTrans * Mathf.PI * 2f ) * 0.25f, magNorm );
            }
            // The vertical value goes into x and the horizontal value into y.
            mistakeTrans.Set( yTrans, xTrans );
        }

        mistakeRepivot.Set( 0.5f, -0.5f );
        Repivot( mistakeRepivot, true, true );
        squishPivot.localPosition = mistakeRepivot + mistakeTrans;
    }

	private Vector2 mistakeTrans = Vector2.zero;
    private Vector2 mistakeRepivot = Vector2.zero;
    protected override void UpdateAnimOccasion()
    {
        base.UpdateAnimOccasion();

        // Runs once after leaving Mistake; the sqrMagnitude test stops it repivoting on every
        // frame.
        if ( CurrentOccasion != TweenDefinition.OccasionEnum.Mistake && mistakeTrans.sqrMagnitude > Mathf.Epsilon )
        {
            mistakeTrans = Vector2.zero;
            mistakeRepivot.Set( 0.5f, -0.5f );
            Repivot( mistakeRepivot, true, true );
            squishPivot.localPosition = mistakeRepivot + mistakeTrans;
        }
    }
}
