/*
 * Plays the Tink tween on the renderable's cell whenever it receives an input in the TRIGGERED
 * state.
 */
using UnityEngine;

[RequireComponent(typeof(OgmoRenderable))]
public class GenericTinker : MonoBehaviour
{
    [SerializeField]
    OgmoRenderable _rend = null;
    public OgmoRenderable rend
    {
        // Looked up on first use and cached when nothing was assigned in the inspector.
        get{
            if(_rend == null)
            {
                _rend = GetComponent<OgmoRenderable>();
            }
            return _rend;
        }
    }

    public void updateInput(InputManager.GameInput input)
    {
        if (rend != null && input.state == InputManager.GameInput.eInputState.TRIGGERED){ 
            rend.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.Tink);
        }
    }
}
