/*
 * Background tiles whose active sprite is 5 act as doors. A timer rises each frame while the door
 * is open and falls while it is closed. Its fraction of doorDuration picks the frame, so opening
 * plays the sprites forward and closing plays them back.
 */
using UnityEngine;

public class CharBkgdRenderable : OgmoRenderable
{
	public float doorDuration = 0.3f;

	private bool isDoorOpen = false;
	/// <summary>
	/// Starts at -1, below the travel range. The setter clamps it into 0..doorDuration so that a
	/// new open or close starts from the current position.
	/// </summary>
	private float doorTimer = -1f;

	public bool IsDoor() { return ActiveSprite == 5; }
	public bool IsDoorOpen
	{
		get { return isDoorOpen && IsDoor(); }
		set
		{
			isDoorOpen = value;
			doorTimer = Mathf.Clamp( doorTimer, 0f, doorDuration );
			UpdateDoorAnim();
		}
	}

	public void OpenDoor()
	{
        if ( IsDoor() == false )
            return;

		IsDoorOpen = true;
	}
	public void CloseDoor()
	{
        if ( IsDoor() == false )
            return;

		IsDoorOpen = false;
	}

	public override void Init( LogicCell _cell )
	{
		isDoorOpen = false;
		doorTimer = -1f;
		base.Init( _cell );
	}

    protected override void HandleDefaultMistakeAnim() { CurrentOccasion = TweenDefinition.OccasionEnum.Idle; }


	protected void UpdateDoorAnim()
	{
		if ( IsDoor() == false || spriteDefs[ ActiveSprite ] == null )
			return;

		float pctOpen = Mathf.Clamp01( doorTimer / doorDuration );
		// Frames change only while the timer is inside its travel range. With a duration of 0.3, a
		// timer of 0.15 and 5 sprites, pctOpen is 0.5 and the frame is round(0.5 × 4) = 2.
		if ( ( IsDoorOpen && doorTimer <= doorDuration ) || ( IsDoorOpen == false && doorTimer >= 0f)  )
            Frame = Mathf.RoundToInt( pctOpen * ( spriteDefs[ ActiveSprite ].sprites.Length - 1 ) );
	}

    protected override void UpdateAnim()
    {
		// Base UpdateAnim is not called, so TweenTimer is advanced here directly.
		TweenTimer += Time.deltaTime;

		if ( IsDoor() )
		{
			doorTimer += IsDoorOpen ? Time.deltaTime : -Time.deltaTime;
			UpdateDoorAnim();
		}
    }
}
