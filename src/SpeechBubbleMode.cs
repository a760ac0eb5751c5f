/// <summary>
/// The icons of a speech bubble. Each value is the index of its sprite set on the bubble's icon
/// renderer (SpeechRenderable sets ActiveSprite to it), so the sprite sets are laid out in this
/// order.
/// </summary>
public enum SpeechBubbleMode
{
    GOOD = 0,
    BAD = 1,
    VALIDATOR_GOOD = 2,
    VALIDATOR_BAD = 3
}
