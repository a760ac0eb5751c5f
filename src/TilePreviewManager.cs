/*
 * Both Start and Update are empty, so this component does nothing at runtime.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TilePreviewManager : MonoBehaviour
{
    void Start()
    {
		
    }

    void Update()
    {
		
    }
}
