using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScreen : MonoBehaviour
{
    /// <summary>
    /// Shows the loading screen and loads the scene with that build index.
    /// </summary>
    public void LoadScene(int index) {
        gameObject.SetActive(true);
        SceneManager.LoadScene(index);
    }
}
