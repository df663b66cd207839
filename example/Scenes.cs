// The host's part of each scene: builds its objects with the fields wired as the Unity scene wires
// them. The example and the tests both build their scenes here.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    /// <summary>
    /// One board object is built per tag, in this order; MovePlayer treats only the four tags
    /// starting with Fraction as a piece in the head's new cell.
    /// </summary>
    public static readonly string[] boardTags = { "Fraction1", "Fraction2", "Fraction4", "Fraction8", "Enemy", "PowerUp" };

    /// <summary>
    /// Builds the level and runs it for the 1 s before the snake's first step.
    /// </summary>
    public static LevelController StartLevel(LevelController.Difficulty difficulty, bool phone) {
        // Destroys what an earlier scene left and drops its pending routines and invokes, so one
        // process can build scene after scene.
        Engine.Reset();
        Application.platform = phone ? RuntimePlatform.Android : RuntimePlatform.WindowsPlayer;
        GameObject controllers = new GameObject("LevelController");
        // AddComponent sends no Awake here: every field wired below is in place when the first
        // frame of Engine.Run sends Awake, then Start, which LevelController.Start relies on.
        LevelController level = controllers.AddComponent<LevelController>();
        level.difficulty = difficulty;

        level.missionController = controllers.AddComponent<MissionController>();
        // MissionController.Awake draws the first mission from this list in that first frame, so
        // the list must be filled before Engine.Run.
        level.missionController.missions = Enumerable.Range(1, 8).ToList();
        if (difficulty == LevelController.Difficulty.Hard) {
            level.missionController.missions.AddRange(new[] { 12, 16 });
        }
        level.missionController.text = new GameObject("MissionText").AddComponent<TextMeshProUGUI>();
        level.scoreController = controllers.AddComponent<ScoreController>();
        level.scoreController.text = new GameObject("ScoreText").AddComponent<TextMeshProUGUI>();
        level.livesController = controllers.AddComponent<LivesController>();
        level.livesController.hearts = Enumerable.Range(1, 5).Select(i => new GameObject("Heart" + i).AddComponent<Image>()).ToArray();
        level.soundController = controllers.AddComponent<SoundController>();
        level.soundController.source = controllers.AddComponent<AudioSource>();
        // Each public AudioClip field gets a clip named after it, so playing the eat clip prints
        // sound eat.
        foreach (FieldInfo clip in typeof(SoundController).GetFields().Where(f => f.FieldType == typeof(AudioClip))) {
            clip.SetValue(level.soundController, new AudioClip { name = clip.Name });
        }

        GameObject head = new GameObject("Snake");
        // Integer division puts the head mid-board: 10 / 2 and 8 / 2 give cell 5,4, which becomes
        // the path's first node in LevelController.Start.
        head.transform.position = new Vector3(level.width / 2, level.height / 2, 0);
        level.snake = head.AddComponent<Snake>();
        head.AddComponent<Animator>();
        head.AddComponent<Collider2D>();
        Child(head, "HeadSprite");
        level.snake.empty1 = Placeholder("empty1", 2, head.transform.position);
        level.snake.empty2 = Placeholder("empty2", 1, head.transform.position);
        // Engine.Prefab keeps the template out of the scene, so only its copies get messages and
        // triggers.
        level.snake.partPrefab = PartPrefab();

        foreach (string tag in boardTags) {
            GameObject o = new GameObject(tag) { tag = tag };
            // Positions come later, from SetupBoard in LevelController.Start; the collider lets
            // Engine.Triggers report the head coming within a cell of the object.
            o.AddComponent<Collider2D>();
            level.boardObjects.Add(o);
        }
        // 1 s is 64 frames of 1/64 s; the first one sends Awake and Start to the active objects
        // built above.
        Engine.Run(1f);
        return level;
    }

    static SpriteRenderer Child(GameObject parent, string name) {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child.AddComponent<SpriteRenderer>();
    }

    static GameObject Placeholder(string name, int sprites, Vector3 position) {
        GameObject placeholder = new GameObject(name);
        placeholder.transform.position = position;
        placeholder.AddComponent<FractionSPRCtrl>();
        for (int i = 0; i < sprites; i++) {
            Child(placeholder, name + " sprite");
        }
        return placeholder;
    }

    static GameObject PartPrefab() {
        GameObject prefab = new GameObject("Part");
        SnakePart part = prefab.AddComponent<SnakePart>();
        part.spriteRenderer = Child(prefab, "Sprite");
        part.spritesEasy = Sprites("easy");
        part.spritesNormalHard = Sprites("normal");
        part.fullCircleEasy = new Sprite { name = "full easy" };
        part.fullCircleNormal = new Sprite { name = "full normal" };
        part.fullCircleHard = new Sprite { name = "full hard" };
        SpriteRenderer explosion = Child(prefab, "Explosion");
        part.expAnim = explosion.gameObject.AddComponent<Animator>();
        // Copy keeps activeSelf, so each part starts with its explosion and white background
        // hidden.
        explosion.gameObject.SetActive(false);
        part.whiteBG = Child(prefab, "WhiteBG").gameObject;
        part.whiteBG.SetActive(false);
        return Engine.Prefab(prefab);
    }

    static Sprite[] Sprites(string set) {
        return Enumerable.Range(1, 8).Select(i => new Sprite { name = set + " " + i + "/8" }).ToArray();
    }

    /// <summary>
    /// A line of input, empty or "X Y": the value that the Move action hands to Snake.InputMove.
    /// Then the game runs for one step.
    /// </summary>
    public static void Step(LevelController level, string line) {
        // Null separators split on whitespace, and dropping empty entries makes a blank line give
        // no pair, so no InputMove is sent for it.
        string[] xy = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
        // The invariant culture reads 0.5 alike on every locale; anything but exactly two numbers
        // is ignored.
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) {
            level.snake.InputMove(new InputAction.CallbackContext(new Vector2(x, y)));
        }
        // timerMax is read before the run, so a step lasts the step time plus one frame: 0.5 +
        // 1/64 s is 33 frames.
        Engine.Run(level.timerMax + Engine.frameTime);
    }

    public static string State(LevelController level) {
        Snake snake = level.snake;
        GridNode head = snake.path[snake.path.Count - 1];
        List<string> state = new List<string> {
            $"head {head.x},{head.y} {snake.headDirection}",
            "parts " + string.Join(",", snake.parts.Select(p => p.value)),
            "size " + snake.size,
            "score " + level.scoreController.text.text,
            "mission " + level.missionController.text.text,
            "lives " + level.livesController.currentLives
        };
        // A sortingOrder of -500 marks a hidden placeholder, which the state leaves out.
        if (snake.empty1Spr.sortingOrder != -500) state.Add("empty1 " + Cell(snake.empty1));
        if (snake.empty2Spr.sortingOrder != -500) state.Add("empty2 " + Cell(snake.empty2));
        // Destroyed objects compare equal to null, so only live, active objects are listed, in
        // list order.
        state.AddRange(level.boardObjects.Where(o => o != null && o.activeSelf).Select(o => o.tag + " " + Cell(o)));
        return string.Join(" | ", state);
    }

    static string Cell(GameObject o) {
        // Rounding turns a position between cells into the nearest cell, for example 4.6 into 5.
        return Mathf.RoundToInt(o.transform.position.x) + "," + Mathf.RoundToInt(o.transform.position.y);
    }

    public static VideoPlayer StartLogo() {
        Engine.Reset();
        GameObject logo = new GameObject("Logo");
        VideoPlayer video = logo.AddComponent<VideoPlayer>();
        // Program runs 150 frames of 1/64 s, and the VideoPlayer raises loopPointReached on its
        // 150th Update.
        video.frameCount = 150;
        logo.AddComponent<LogoSkip>();
        return video;
    }

    public static GameOver StartGameOver() {
        Engine.Reset();
        GameOver gameOver = new GameObject("GameOver").AddComponent<GameOver>();
        gameOver.loading = new GameObject("LoadingScreen").AddComponent<LoadingScreen>();
        gameOver.loading.gameObject.SetActive(false);
        return gameOver;
    }

    /// <summary>
    /// The game-over screen's buttons: yes, no and page.
    /// </summary>
    public static void Press(GameOver gameOver, string button) {
        // Any other word is ignored.
        switch (button) {
            case "yes": gameOver.ButtonYes(); break;
            case "no": gameOver.ButtonNo(); break;
            case "page": gameOver.SelneDexPage(); break;
        }
    }
}
