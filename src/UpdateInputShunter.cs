/*
 * Forwards input to a target transform, which defaults to the parent, and drops input while time
 * is stopped.
 */
using UnityEngine;

public class UpdateInputShunter : MonoBehaviour
{
    public Transform target = null;

	void AssignShunterTarget(Transform _target) { target = _target; }

    void updateInput(InputManager.GameInput input)
    {
        if (target == null)
        {
            target = transform.parent;
        }

        if (!Mathf.Approximately(Time.timeScale, 0.0f))
        {
            target.SendMessage("updateInput", input, SendMessageOptions.RequireReceiver);
        }
    }
}
