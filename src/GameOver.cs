/*
 * Menu buttons that load scene 2 or scene 1 through the assigned LoadingScreen, plus one that
 * opens a web page.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameOver : MonoBehaviour
{
    public LoadingScreen loading;

    public void ButtonYes() {
        loading.LoadScene(2);
    }

    public void ButtonNo() {
        loading.LoadScene(1);
    }

    public void SelneDexPage() {
        Application.OpenURL("https://studio.example/");
    }
}
