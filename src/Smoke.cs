/*
 * Draws a band of scrolling smoke whose height and opacity follow a pressure value. AddSmoke
 * raises progress within 0 to 1, and Update lets it decay. A PID wired to read visibleProgress and
 * progress and to write visibleProgress moves the shown value each frame. OnGameReset must run
 * before Update does anything useful: it sizes the target, sets the base offset and builds the
 * layers once. Each SmokeLayer is a tiled image that slides sideways by one sprite width per
 * period and then wraps.
 */
using System.Collections.Generic;
#pragma warning disable 0649
using UnityEngine;
using UnityEngine.UI;

public class Smoke : MonoBehaviour {
    
    public RectTransform target;
    public CanvasGroup group;

    public Sprite smokeSprite;
    public Material smokeMat;
    protected float spriteNativeWidth;

#region Parameters
    public int smokeChildrenCount = 3;
    public float horizontalSpeed = 5;
    public float smokeDecay = 0.01f;
    public float maxVertExtension = 0.25f;

#endregion

    [Range(0, 1)][SerializeField]
    protected float progress = 0;
    protected float visibleProgress = 0;
    protected float vertOffset = 0;
    public PID.InitParams PIDParams = new PID.InitParams();
    PID visibleProgressPID;
    public float GetProgress() { return progress; }
    public float GetVisibleProgress() { return visibleProgress; }
    public void SetVisibleProgress( float val ) { visibleProgress = val; }

    protected float timer = 0;
    Vector2 newPos = new Vector2();
	float letterboxHeight = 0;

	public AnimationCurve alphaCurve = new AnimationCurve();

    [System.Serializable]
    public class SmokeLayer {
        public GameObject gameObject { get; protected set; }
        public float spriteWidth { get; protected set; }
        public RectTransform rect { get; protected set; }

        protected float timer = 0;
        protected Vector2 newPos = new Vector2(0, 0);
        protected Vector2 offset = new Vector2();
        protected float layerModifier = 1;

        public SmokeLayer(int idx, Sprite sprite, Material mat, Vector2 offset, float brightness, RectTransform parent ) {
            // A random start time keeps the layers out of step once wrapped by the period.
            timer = UnityEngine.Random.Range(0f, 100f);

            gameObject = new GameObject("SmokeLayer" + idx, new System.Type[] {
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image) });
            gameObject.transform.SetParent(parent, false);
            // Each new layer becomes the first sibling, so later, dimmer layers draw behind
            // earlier ones.
            gameObject.transform.SetAsFirstSibling();

            this.offset = offset;

            Image image = gameObject.GetComponent<Image>();
            rect = gameObject.GetComponent<RectTransform>();

            image.sprite = sprite;
            image.material = mat;

            rect.pivot = Vector2.zero;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            image.type = Image.Type.Simple;
            // Native size is measured in Simple mode to get one tile's width before switching to
            // Tiled.
            image.SetNativeSize();
            spriteWidth = image.rectTransform.rect.width;
            image.type = Image.Type.Tiled;

            // Anchored at minus offset and grown by twice offset, the layer overhangs its parent
            // by offset on every side.
            rect.anchoredPosition = -offset;
            rect.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, parent.rect.width + 2*offset.x ); 
            rect.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, parent.rect.height + 2*offset.y ); 

            layerModifier = brightness;
            image.color = new Color( brightness*0.5f, brightness*0.5f, brightness*0.5f, brightness );
        }

        public void Advance( float speed ) {
            // speed is a period in seconds, and brightness scales the elapsed time so dimmer
            // layers drift slower; for example, period 5 and timer 2.5 put x at minus half a
            // sprite width minus offset.x.
            timer = (Time.deltaTime * layerModifier + timer) % speed;
            newPos.x = -(Mathf.Clamp01(timer / speed) * spriteWidth + offset.x);
            newPos.y = -offset.y;

            rect.anchoredPosition = newPos;
        }
    }
    List<SmokeLayer> smokeLayers = new List<SmokeLayer>();

    public void AddSmoke(float amount) {
        progress = Mathf.Clamp01(progress + amount);
    }

    public void OnEnable() {
        if( visibleProgressPID == null ) {
            // Built only once; later enables pass the current PIDParams with null delegates to
            // Reassign.
            visibleProgressPID = new PID( PIDParams, new PID.Getfloat(GetVisibleProgress), new PID.Getfloat(GetProgress), new PID.Setfloat(SetVisibleProgress) );
        } else {
            visibleProgressPID.Reassign( PIDParams, null, null, null );
        }
    }
    public void OnGameReset() {
        progress = 0;
        if( group != null ) { group.alpha = progress; }

        newPos = Vector2.zero;
		newPos.y = -vertOffset;
		target.anchoredPosition = newPos;

		target.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, Screen.width * 2 );

		letterboxHeight = target.rect.height/2;

        // Layers are built only on the first reset. With three layers, offsets step by (20, 10),
        // brightness runs 1, 0.83 and 0.67, and vertOffset ends at 15, so only later resets use
        // that value.
        if (smokeLayers.Count <= 0) {
            Vector2 currentSmokeOffset = new Vector2(0, 0);
            float currentSmokeBrightness = 1;
            for (int i = 0; i < smokeChildrenCount; i++) {
                SmokeLayer layer = new SmokeLayer(i, smokeSprite, smokeMat, currentSmokeOffset, currentSmokeBrightness, target);
                smokeLayers.Add(layer);
                currentSmokeOffset.x += 20;
                currentSmokeOffset.y += 10;

                currentSmokeBrightness = 1 - (i + 1f) / smokeChildrenCount * 0.5f;

                vertOffset += 5;
            }
        }
    }

    void Update () {
        if (target == null) return;

        progress = Mathf.Clamp01(progress - smokeDecay * Time.deltaTime);
        // Once progress and the shown smoke both reach zero the rest of the frame is skipped,
        // leaving position and alpha as they were.
        if (progress <= 0 && Mathf.Approximately(GetVisibleProgress(), 0)) return;

        visibleProgressPID.Compute();

        timer = (timer + Time.deltaTime) % horizontalSpeed;
        newPos.x = 0;
		// Example: height 400, vertOffset 15, maxVertExtension 0.25 and visible 0.5 give y = -(200
		// + 0.125 * 385), about -248.
		newPos.y = -(letterboxHeight + (Mathf.Approximately(GetVisibleProgress(), 0) ? 0 : GetVisibleProgress() * maxVertExtension) * (target.rect.height-vertOffset));
		target.anchoredPosition = newPos;

		if( group != null ) {
			group.alpha = alphaCurve.Evaluate( Mathf.Clamp01(GetVisibleProgress()) );
		}

		if( !Mathf.Approximately(GetVisibleProgress(), 0) ) {
			for( int i=0; i<smokeLayers.Count; i++ ) {
				smokeLayers[i].Advance( horizontalSpeed );
			}
		}
    }
}
