/*
 * Loads the MainMenu scene as soon as the VideoPlayer on this object reaches the end of its clip.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class LogoSkip : MonoBehaviour
{
    void Start() {
        this.GetComponent<VideoPlayer>().loopPointReached += LoadNextScene;
    }

    void LoadNextScene(VideoPlayer vp) {
        SceneManager.LoadScene("MainMenu");
    }
}
