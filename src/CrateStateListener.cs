/*
 * Recolours a mesh's material to a neutral, success or failure colour; both setters do nothing
 * when no renderer is assigned.
 */
using UnityEngine;

public class CrateStateListener: MonoBehaviour
{
    public MeshRenderer meshToColor;

    [SerializeField]
    private Color neutralColor = Color.white;

    [SerializeField]
    private Color goodColor = Color.green;

    [SerializeField]
    private Color badColor = Color.red;

    private void ResetCrateStateListener()
    {
        if(meshToColor)
        {
            meshToColor.material.color = neutralColor;
        }
    }

    /// <summary>
    /// True selects goodColor and false badColor; the neutral colour comes back only through
    /// ResetCrateStateListener.
    /// </summary>
    private void AssignCrateStateListener(bool success)
    {
        if(meshToColor)
        {
            if(success)
            {
                meshToColor.material.color = goodColor;
            }
            else
            {
                meshToColor.material.color = badColor;
            }
        }
    }
}
