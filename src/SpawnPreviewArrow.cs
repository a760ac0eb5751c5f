/*
 * Loops an arrow with a trail through three points to preview a spawn path. Setting Visible shows
 * or hides the trail, arrow and mask together and starts at the first point. Init stores the
 * points and saves the trail's length once. Each loop runs on animTimer in seconds and hides the
 * arrow at its end while the game is running.
 */
using UnityEngine;

public class SpawnPreviewArrow : PooledMonoBehaviour {
	public Transform arrowTransform;
	public Transform maskTransform;
	public TrailRenderer trail;

	public Vector3[] keyframes = new Vector3[3];
	float trailLength =  -1;
	protected float animTimer = 0;

	public bool hideAfterThisRun = false;

	bool _visible = false;
	public bool Visible {
		get { return _visible; }
		set {
			if( _visible != value ) {
				trail.enabled = value;
				if( value == true ) {
					transform.position = keyframes[0];
				}
				arrowTransform.gameObject.SetActive( value );
				maskTransform.gameObject.SetActive( value );
				hideAfterThisRun = !value;
			}
			_visible = value;
		}
	}

	public void Init( params Vector3[] _keyframes ) {
		// Exactly three points are copied; a shorter array throws.
		for( int i=0; i<3; i++ ) {
			keyframes[i] = _keyframes[i];
		}
		if( trailLength <= 0 ) {
			trailLength = trail.time;
		}
		trail.time = -1;
		animTimer = 0;
	}

	// Use this for initialization
	void Start () {
		if( trail ) {
			trail.enabled = Visible;
			arrowTransform.gameObject.SetActive( Visible );
			maskTransform.gameObject.SetActive( Visible );
		}
	}

	void OnEnable() {
		// The component turns itself off when the mask or trail is missing.
		enabled = (maskTransform != null && trail != null);
	}
	void OnDisable() {
		Visible = false;
	}
	
	// Update is called once per frame
	void Update () {
		if( !Visible ) {
			return;
		}
		
		Vector3 prevPos = transform.position;
		// Timeline: at 0 it snaps to the first point; from 0 to 1 it moves to the second while the
		// mask slides from up to zero; from 1 to 2 it moves to the third; from 2 to 4 it holds;
		// from 4 to 5 the mask slides down; then the loop restarts.
		if( Mathf.Approximately(animTimer, 0) ) {
			transform.position = keyframes[0];
			maskTransform.localPosition = Vector3.up;
			trail.time = trailLength;
			trail.enabled = Visible;
		} else if( animTimer <= 1 ) {
			transform.position = Vector3.Lerp(keyframes[0], keyframes[1], animTimer);
			maskTransform.localPosition = Vector3.Lerp(Vector3.up, Vector3.zero, Mathf.Clamp01(animTimer));
		} else if( animTimer <= 2 ) {
			transform.position = Vector3.Lerp(keyframes[1], keyframes[2], animTimer-1);
		} else if( animTimer <= 4 ) {
			transform.position = keyframes[2];
		} else if( animTimer <= 5 ) {
			maskTransform.localPosition = Vector3.Lerp(Vector3.zero, Vector3.down, 1-Mathf.Clamp01(5-animTimer));
		} else {
			animTimer = 0;
			trail.time = -1;
			if( GameStateManager.Get(false) && GameStateManager.IsInGameRunning() ) {
				Visible = false;
			}
			return;
		}
		Vector3 posDiff = transform.position - prevPos;
		if( posDiff.sqrMagnitude > Mathf.Epsilon ) {
			// The arrow's up axis turns along the motion, except on the snap back to the start.
			if( !Mathf.Approximately(animTimer, 0) ) {
				arrowTransform.localRotation = Quaternion.LookRotation(Vector3.forward, posDiff);
			}
			if( animTimer > 1 ) {
				maskTransform.localPosition = Vector3.zero;
			}
		}

		animTimer += Time.deltaTime;
		prevPos = transform.position;
	}
}
