/*
 * An empty component that makes Unity add an OgmoRenderable wherever it is attached.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(OgmoRenderable))]
public class SpriteStreamer : MonoBehaviour 
{
}
