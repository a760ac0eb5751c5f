/*
 * Switches to the Main scene, replacing the current one, once the assigned video player reaches
 * the end of its clip.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer))]
public class ContinueAfterSplash : MonoBehaviour {
    public VideoPlayer player;

    void Start() {
        player.loopPointReached += OnSplashFinished;
    }

    public void OnSplashFinished(VideoPlayer vp) {
        SceneManager.LoadScene("Main", LoadSceneMode.Single);
    }
}
