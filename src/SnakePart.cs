/*
 * One segment of the snake, holding a value from 1 to 8 shown with a difficulty-specific sprite.
 * Snake's AddPart sets its value and calls TurnFull at 8, Snake's Update calls Move on each step,
 * and ClearLastPart starts an explosion that destroys the object after 0.5 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.VisualScripting;

public class SnakePart : MonoBehaviour
{
    /// <summary>
    /// SetValue picks sprite index value - 1, so only values from 1 to 8 are valid.
    /// </summary>
    public int value { get; private set; }

    /// <summary>
    /// Target grid cell, updated at once in Move. CheckPos and CheckDistance therefore use the
    /// destination even while the sprite is still gliding.
    /// </summary>
    int cx;
    int cy;

    public SpriteRenderer spriteRenderer;
    public Sprite[] spritesEasy = new Sprite[8];
    public Sprite[] spritesNormalHard = new Sprite[8];

    public Sprite fullCircleEasy;
    public Sprite fullCircleNormal;
    public Sprite fullCircleHard;
    /// <summary>
    /// Once set, SetValue stops changing the sprite, so the full-circle sprite stays.
    /// </summary>
    bool isFull = false;

    public Animator expAnim;
    public GameObject whiteBG;

    void Start() {
        if (LevelController.Instance.difficulty == LevelController.Difficulty.Easy) {
            whiteBG.SetActive(true);
        }
    }

    public void TurnFull() {
        whiteBG.SetActive(false);
        if (LevelController.Instance.difficulty == LevelController.Difficulty.Easy) {
			spriteRenderer.sprite = fullCircleEasy;
		}
		else if (LevelController.Instance.difficulty == LevelController.Difficulty.Normal) {
			spriteRenderer.sprite = fullCircleNormal;
		}
		else {
			spriteRenderer.sprite = fullCircleHard;
		}
        isFull = true;
	}

    public bool CheckPos(int x, int y) {
        return x == cx && y == cy;
    }

    public float CheckDistance(int x, int y) {
        return Vector2.Distance(new Vector2(cx, cy), new Vector2(x, y));
    }

    public void Move(int x, int y) {
        // A jump of more than 3 cells on either axis teleports instead of gliding. For example,
        // moving from (0,0) to (5,0) snaps straight to the new cell.
        if (Mathf.Abs(cx - x) > 3 || Mathf.Abs(cy - y) > 3) {
            cx = x;
            cy = y;
            transform.position = new Vector3(x, y, 0);
            return;
        }

        cx = x;
        cy = y;
        StartCoroutine(MoveSmooth(new Vector3(x, y, 0)));

    }

    IEnumerator MoveSmooth(Vector3 gotoPosition) {
        Vector3 startPosition = transform.position;

        float timer = LevelController.Instance.timerMax;
        while (timer > 0) {
            timer -= Time.deltaTime;
            // t runs from 1 down to 0, so the position goes from the start to the target over one
            // timerMax period.
            transform.position = Vector3.Lerp(gotoPosition, startPosition, timer / LevelController.Instance.timerMax);
            yield return new WaitForNextFrameUnit();
        }

        yield return null;
    }

    public void SetValue(int value) {
        this.value = value;
        if (!isFull) {
			if (LevelController.Instance.difficulty == LevelController.Difficulty.Easy) {
                spriteRenderer.sprite = spritesEasy[value - 1];
            } else {
                spriteRenderer.sprite = spritesNormalHard[value - 1];
            }
        }
    }

    public void StartExplosion() {
        StartCoroutine(Explosion());
    }
    IEnumerator Explosion() {
        spriteRenderer.gameObject.SetActive(false);
        expAnim.gameObject.SetActive(true);
        if (LevelController.Instance.difficulty == LevelController.Difficulty.Easy) {
            // The explosion tint depends on difficulty: Easy gets one color, and all other
            // difficulties another.
            expAnim.gameObject.GetComponent<SpriteRenderer>().color = new Color(45f / 255, 88f / 255, 222f / 255);
		} else {
            expAnim.gameObject.GetComponent<SpriteRenderer>().color = new Color(234f / 255, 216f / 255, 70f / 255);
        }
        yield return new WaitForSeconds(0.5f);
        Destroy(gameObject);
    }
}
