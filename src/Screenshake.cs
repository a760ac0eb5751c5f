/*
 * Shakes a camera around a fixed rest point for a set time, fading the offset out as the timer
 * runs down. Get caches the Screenshake on the main camera so ShakeMain can reach it from
 * anywhere. Each Shake call replaces any shake in progress. Extra transforms listed in
 * alsoShakeThese follow the same random direction and ease back to zero afterwards.
 */
using UnityEngine;

public class Screenshake : MonoBehaviour {
	
	public enum ShakeDir
	{
		HORIZ,
		VERT,
		RAND
	}
	
	[Range(0f, 1f)]
	protected float intensity;
    Camera myCamera;
    Vector2 screenDimInUnitySpace = new Vector2();
	
	protected Vector3 rootedPosition = new Vector3();
	
	protected float duration = -1;
	protected float timer = -1;
	
	protected ShakeDir dir = ShakeDir.RAND;

	[System.Serializable]
	public struct AlsoShakeThese {
		public Transform xForm;
		public Vector2 multiplier;
		public float lerpRate;
	}

	public AlsoShakeThese[] alsoShakeThese = new AlsoShakeThese[0];

	static Screenshake mainCameraScreenShaker = null;

	public static Screenshake Get() {
		if( mainCameraScreenShaker == null ) {
			mainCameraScreenShaker = Camera.main.GetComponent<Screenshake>();
		}
		return mainCameraScreenShaker;
	}
	public static void ShakeMain( ShakeDir _dir, float _duration = 0.2f, float _intensity = 0.01f ) {
		if( Get() != null ) {
			Get().Shake( _dir, _duration, _intensity );
		}
	}


	public bool IsShaking() {
		return timer > 0;
	}

	// Use this for initialization
	void Start () {
		myCamera = GetComponent<Camera>();
		if(myCamera == null)
			myCamera = Camera.main;
		
		Vector2 screenDim = new Vector2(Screen.width, Screen.height);
		// World units per pixel times screen size over two gives half the visible area; for
		// example, 1920x1080 at size 5 gives about (8.89, 5), so intensity 0.01 moves the camera
		// at most 0.089 by 0.05.
		float unitSpaceMultiplier = myCamera.orthographicSize / (Screen.height /2f);
		screenDimInUnitySpace = screenDim * (unitSpaceMultiplier/2.0f);
		
		InitScreenshake();
	}
	
	void InitScreenshake() {
		// Shakes are offsets from this rest point; the camera's later position is never read
		// again.
		rootedPosition = myCamera.transform.position;
		timer = -1;	
	}
	
	public void Shake( ShakeDir _dir, float _duration = 0.5f, float _intensity = 0.01f ) {

		dir = _dir;
		intensity = _intensity;
		duration = _duration;
		timer = _duration;
	}	
	
	
	
	// Update is called once per frame
	void Update () {
		if( Mathf.Approximately( Time.timeScale, 0 ) ) {
			return;
		}
		if(IsShaking()) {
			timer -= Time.deltaTime;

			Vector3 shakeVect = rootedPosition;
			Vector2 randShakeVect = Random.insideUnitCircle;
			float xShake = dir == ShakeDir.VERT ? 0 : randShakeVect.x;
			float yShake = dir == ShakeDir.HORIZ ? 0 : randShakeVect.y;
			shakeVect.x += screenDimInUnitySpace.x * intensity * xShake;
			shakeVect.y += screenDimInUnitySpace.y * intensity * yShake;
			
			// Amplitude falls linearly: with duration 0.5 and 0.25 left, the offset is halved. The
			// last frame clamps to 0 and puts the camera exactly at rest.
			float lerp = Mathf.Clamp01( timer / duration );
			
			myCamera.transform.position = Vector3.Lerp( rootedPosition, shakeVect, lerp );
			
			
			
			for( int i=0; i<alsoShakeThese.Length; i++) {
				alsoShakeThese[i].xForm.localPosition = Vector3.Lerp( alsoShakeThese[i].xForm.localPosition, new Vector3( xShake*alsoShakeThese[i].multiplier.x, yShake*alsoShakeThese[i].multiplier.y ), alsoShakeThese[i].lerpRate);

			}
		} else {
			for( int i=0; i<alsoShakeThese.Length; i++) {
				if( (alsoShakeThese[i].xForm.localPosition).sqrMagnitude > Mathf.Epsilon ) {
					alsoShakeThese[i].xForm.localPosition = Vector3.Lerp( alsoShakeThese[i].xForm.localPosition, Vector3.zero, alsoShakeThese[i].lerpRate);
				}
			}
		}
	}
}
