using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LivesController : MonoBehaviour
{
    public int currentLives = 3;

    /// <summary>
    /// One heart a life, shown while the life is there.
    /// </summary>
    public Image[] hearts;

    void Start() {
        ShowHearts();
    }

    void ShowHearts() {
        for (int i = 0; i < hearts.Length; i++) {
            hearts[i].enabled = i < currentLives;
        }
    }

    public void GainLife() {
        if (currentLives < hearts.Length) {
            currentLives++;
        }
        ShowHearts();
    }

    /// <summary>
    /// After the last life the GameOver scene loads 2 s later. Without a push-back to follow (the
    /// burst), the snake dies and is held here, as GoingBack does after a push-back.
    /// </summary>
    public void LoseLife(bool pushedBack) {
        currentLives--;
        ShowHearts();
        if (currentLives == 0) {
            Invoke("LoadGameOver", 2f);
            if (!pushedBack) {
                LevelController.Instance.snake.animator.SetTrigger("Die");
                LevelController.Instance.snake.waiting = true;
            }
        }
    }

    void LoadGameOver() {
        SceneManager.LoadScene("GameOver");
    }
}
