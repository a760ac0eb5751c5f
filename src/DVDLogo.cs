/*
 * Bounces a rect around inside its parent like a screensaver logo, logging and awarding an
 * achievement when it reaches a corner. Each frame the distance from the edge it is heading for
 * shrinks. On reaching that edge, the distance is re-measured from the opposite edge and the
 * direction flag flips. A corner is a frame where both axes flip at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class DVDLogo : MonoBehaviour {

    public RectTransform parentRect;
    public RectTransform rect;
    protected bool up;
    protected bool left;
    private int counter;

    private Vector2 dims = new Vector2();
    private Vector2 insets = new Vector2();

    public float speed = 5.0f;

    public List<Vector2> bounces = new List<Vector2>();

    private void Start() {
        if (rect == null) {
            rect = GetComponent<RectTransform>();
        }
        if (parentRect == null) {
            parentRect = rect.parent.GetComponent<RectTransform>();
        }
        dims.Set(rect.rect.width, rect.rect.height);
        // Centres the logo at first, e.g. an 800-wide parent and a 200-wide logo give 300 on each
        // side.
        insets.Set((parentRect.rect.width - dims.x) / 2.0f, (parentRect.rect.height - dims.y) / 2.0f);
        up = Random.value > 0.5f;
        left = Random.value > 0.5f;
    }

    private void OnEnable() {
        // The first enable comes before Start, which sets a missing parentRect and the insets.
        if (parentRect != null) {
            insets.Set((parentRect.rect.width - dims.x) / 2.0f, (parentRect.rect.height - dims.y) / 2.0f);
        }
        counter = 0;
    }

    private bool UpdateInsetX() {
        // speed is in rect units per second.
        insets.x -= Time.deltaTime * speed;
        if (insets.x <= 0.0f) {
            left = !left;
            // This is the same spot measured from the opposite edge, e.g. 600 from the right
            // equals 0 from the left when 800 minus 200.
            insets.x = parentRect.rect.width - dims.x;
            return true;
        }
        return false;
    }

    private bool UpdateInsetY() {
        insets.y -= Time.deltaTime * speed;
        if (insets.y <= 0.0f) {
            up = !up;
            insets.y = parentRect.rect.height - dims.y;
            return true;
        }
        return false;
    }

    void Update() {
        bool corner = UpdateInsetX();
        // &= does not short-circuit, so both axes move every frame; the result is true only if
        // both flipped in the same frame.
        corner &= UpdateInsetY();
        // The inset is measured from the edge the logo is heading toward, so shrinking it moves
        // the logo that way.
        rect.SetInsetAndSizeFromParentEdge(
            (up) ? RectTransform.Edge.Top : RectTransform.Edge.Bottom,
            insets.y, dims.y);
        rect.SetInsetAndSizeFromParentEdge(
            (left) ? RectTransform.Edge.Left : RectTransform.Edge.Right,
            insets.x, dims.x);

        if (corner) {
            GameStateManager.Log("Corner Achieved!  Iter: " + counter, gameObject);
            // The achievement is skipped when there is no manager or social service.
            if (GameStateManager.Get(false) != null &&
                GameStateManager.Get(false).social != null) {
                GameStateManager.Get(false).social.TriggerAchievement(
                    SocialManager.AchievementEnum.DVDCorner);
            }
        }
    }
}
