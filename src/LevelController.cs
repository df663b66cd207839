using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level: the board, the snake's steps on it and the controllers that the scripts call.
/// </summary>
public class LevelController : MonoBehaviour
{
    public static LevelController Instance;

    public enum Difficulty {
        Easy,
        Normal,
        Hard
    }

    public Difficulty difficulty;

    public MissionController missionController;
    public SoundController soundController;
    public LivesController livesController;
    public ScoreController scoreController;
    public Snake snake;

    /// <summary>
    /// The time of one snake step, in seconds.
    /// </summary>
    public float timerMax = 0.5f;

    /// <summary>
    /// The board in cells.
    /// </summary>
    public int width = 10;
    public int height = 8;

    /// <summary>
    /// The fraction pieces, enemies and power-ups.
    /// </summary>
    public List<GameObject> boardObjects = new List<GameObject>();

    void Awake() {
        Instance = this;
    }

    void Start() {
        GridNode start = new GridNode(Mathf.RoundToInt(snake.transform.position.x), Mathf.RoundToInt(snake.transform.position.y));
        // Snake reads as far back as path.Count - 4 - parts.Count, so with the first part the path
        // starts as 5 copies of the head's cell.
        for (int i = 0; i < 5; i++) {
            snake.path.Add(start);
        }
        snake.AddPart(8);
        missionController.startValue = snake.size;
        missionController.UpdateMTotal(snake.size);
        scoreController.SetValue(snake.size);
        SetupBoard();
    }

    /// <summary>
    /// Steps the head one cell. A wall or the body is a crash: a life is lost and the head is
    /// pushed back. Returns true when a fraction piece lies in the new cell.
    /// </summary>
    public bool MovePlayer(Vector3 direction) {
        GridNode head = snake.path[snake.path.Count - 1];
        GridNode next = new GridNode(head.x + Mathf.RoundToInt(direction.x), head.y + Mathf.RoundToInt(direction.y));
        snake.path.Add(next);
        StartCoroutine(MovePlayerSmooth(new Vector3(next.x, next.y, 0), true));

        bool crash = next.x < 0 || next.y < 0 || next.x >= width || next.y >= height;
        foreach (SnakePart part in snake.parts) {
            crash |= part.CheckPos(next.x, next.y);
        }
        if (crash) {
            livesController.LoseLife(true);
            snake.MoveBack(1);
            return false;
        }
        foreach (GameObject o in boardObjects) {
            if (o != null && o.activeSelf && o.tag.StartsWith("Fraction") && OnCell(o, next.x, next.y)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Slides the head to target, over one step, or over the 0.5 s that GoingBack waits for a
    /// push-back.
    /// </summary>
    public IEnumerator MovePlayerSmooth(Vector3 target, bool step) {
        Vector3 startPosition = snake.transform.position;
        float time = step ? timerMax : 0.5f;
        float timer = time;
        while (timer > 0) {
            timer -= Time.deltaTime;
            snake.transform.position = Vector3.Lerp(target, startPosition, timer / time);
            yield return null;
        }
    }

    /// <summary>
    /// An eaten piece (Vector2.zero) shows again on a free cell. A spat piece lands 3 cells from
    /// the head along the direction, kept on the board.
    /// </summary>
    public void EatFraction(GameObject piece, Vector2 direction) {
        piece.SetActive(true);
        if (direction == Vector2.zero) {
            PlaceFree(piece);
            return;
        }
        GridNode head = snake.path[snake.path.Count - 1];
        int x = Mathf.Clamp(head.x + Mathf.RoundToInt(direction.x) * 3, 0, width - 1);
        int y = Mathf.Clamp(head.y + Mathf.RoundToInt(direction.y) * 3, 0, height - 1);
        piece.transform.position = new Vector3(x, y, 0);
    }

    /// <summary>
    /// The step gets 1/16 s shorter with each whole circle past the first, down to 0.25 s, which
    /// stays above the 0.2 s catch delay.
    /// </summary>
    public void SetTimer(int size) {
        timerMax = Mathf.Max(0.25f, 0.5f - (size / 8 - 1) / 16f);
    }

    /// <summary>
    /// Puts every board object that is still there on a free random cell.
    /// </summary>
    public void SetupBoard() {
        foreach (GameObject o in boardObjects) {
            if (o != null) {
                PlaceFree(o);
            }
        }
    }

    void PlaceFree(GameObject o) {
        int x, y;
        do {
            x = Random.Range(0, width);
            y = Random.Range(0, height);
        } while (!IsFree(x, y, o));
        o.transform.position = new Vector3(x, y, 0);
    }

    bool IsFree(int x, int y, GameObject except) {
        GridNode head = snake.path[snake.path.Count - 1];
        if (x == head.x && y == head.y) {
            return false;
        }
        foreach (SnakePart part in snake.parts) {
            if (part.CheckDistance(x, y) < 1) {
                return false;
            }
        }
        foreach (GameObject o in boardObjects) {
            if (o != null && o != except && OnCell(o, x, y)) {
                return false;
            }
        }
        return true;
    }

    static bool OnCell(GameObject o, int x, int y) {
        return Mathf.RoundToInt(o.transform.position.x) == x && Mathf.RoundToInt(o.transform.position.y) == y;
    }
}
