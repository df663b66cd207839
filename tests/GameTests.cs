/*
 * Drives the menu and level scenes and checks their results. Each test starts a scene through
 * Scenes and advances it by frame time with Engine or by single moves with Step. It then checks
 * snake, board and controller state and the lines written to standard output. LevelTests helpers
 * depend on order: Start builds the level, sets the mission and fixes the heading, then Park, Put
 * and Eat place board objects by tag before Step advances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene and Console are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds its scene as the example does; what Unity would show or play is read from
/// standard output.
/// </summary>
public abstract class SceneTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this writer holds only what that test's scene
    /// writes.
    /// </summary>
    protected readonly StringWriter output = new StringWriter();

    protected SceneTest() {
        Console.SetOut(output);
    }
}

public class MenuTests : SceneTest
{
    [Fact]
    public void LogoVideoEndLoadsMainMenu() {
        // Runs to one frame before the logo video ends, (frameCount - 1) * frameTime, so the
        // single Frame after the empty check must be the one that loads MainMenu.
        Engine.Run((Scenes.StartLogo().frameCount - 1) * Engine.frameTime);
        Assert.Equal("", output.ToString());
        Engine.Frame();
        Assert.Equal("load scene MainMenu", output.ToString().Trim());
    }

    [Theory]
    [InlineData("yes", "load scene 2")]
    [InlineData("no", "load scene 1")]
    [InlineData("page", "open url https://studio.example/")]
    public void GameOverButtons(string button, string shown) {
        // Each case presses one button on a fresh GameOver scene and expects exactly one line of
        // output.
        Scenes.Press(Scenes.StartGameOver(), button);
        Assert.Equal(shown, output.ToString().Trim());
    }
}

public class LevelTests : SceneTest
{
    LevelController level;
    Snake snake;

    /// <summary>
    /// The head is the last node of snake.path.
    /// </summary>
    GridNode Head => snake.path[snake.path.Count - 1];
    /// <summary>
    /// First throws when no board object carries the tag, so every tag used here must be in
    /// level.boardObjects.
    /// </summary>
    GameObject Board(string tag) => level.boardObjects.First(o => o.tag == tag);
    /// <summary>
    /// Each tail part's value, in part order; the snake's size is expected to equal their sum.
    /// </summary>
    int[] Values => snake.parts.Select(p => p.value).ToArray();
    string Output => output.ToString();

    // The head starts on (5,4) of the 10 x 8 board and heads right at the first step.
    void Start(LevelController.Difficulty difficulty, int mission) {
        level = Scenes.StartLevel(difficulty, false);
        snake = level.snake;
        level.missionController.mission = mission;
        // Setting Up and then sending a rightward input gives every test the same heading;
        // Steering expects the first Step to reach (6,4) facing Right.
        snake.headDirection = Snake.HeadDirection.Up;
        snake.InputMove(new UnityEngine.InputSystem.InputAction.CallbackContext(Vector2.right));
        Park();
    }

    // The board objects wait on the top row, out of the head's way.
    void Park() {
        for (int i = 0; i < Scenes.boardTags.Length; i++) {
            // Object i goes to (i, 7); no test moves the head above row 5, so parked objects stay
            // out of the way.
            Put(Scenes.boardTags[i], i, 7);
        }
    }

    void Step(string line = "") => Scenes.Step(level, line);

    void Put(string tag, int x, int y) => Board(tag).transform.position = new Vector3(x, y, 0);

    // The piece lies one cell ahead of the head.
    void Eat(string tag) {
        Park();
        // x + 1 is ahead only while the head faces Right, which every caller keeps.
        Put(tag, Head.x + 1, Head.y);
        Step();
    }

    void AssertHead(int x, int y, Snake.HeadDirection direction) {
        Assert.Equal((x, y, direction), (Head.x, Head.y, snake.headDirection));
    }

    [Fact]
    public void Steering() {
        Start(LevelController.Difficulty.Normal, 8);
        Step();
        AssertHead(6, 4, Snake.HeadDirection.Right);
        // A move straight back against the heading is expected to be ignored: the head goes on to
        // (7,4).
        Step("-1 0");
        AssertHead(7, 4, Snake.HeadDirection.Right);
        Step("0 1");
        AssertHead(7, 5, Snake.HeadDirection.Up);
        // The diagonal "1 1" is expected to resolve to Right, giving (8,5).
        Step("1 1");
        AssertHead(8, 5, Snake.HeadDirection.Right);

        // On Android the same kind of line gives other turns: "1 -4" keeps Right to (9,5), while
        // "2 -8" turns Down to (9,4).
        Application.platform = RuntimePlatform.Android;
        Step("1 -4");
        AssertHead(9, 5, Snake.HeadDirection.Right);
        Step("2 -8");
        AssertHead(9, 4, Snake.HeadDirection.Down);
    }

    [Fact]
    public void StepMovesHeadAndBodyAlongPath() {
        Start(LevelController.Difficulty.Normal, 8);
        Step();
        Step("0 1");
        // After Right then Up, the head is on (6,5) and the first part on the head's previous cell
        // (6,4).
        Assert.Equal(new Vector3(6, 5, 0), snake.transform.position);
        Assert.Equal(new Vector3(6, 4, 0), snake.parts[0].transform.position);
    }

    [Fact]
    public void RightPieceGrowsTheTail() {
        Start(LevelController.Difficulty.Normal, 12);
        Eat("Fraction4");
        Eat("Fraction2");
        Assert.Equal(new[] { 8, 6 }, Values);
        Eat("Fraction4");
        Assert.Equal(new[] { 8, 8, 2 }, Values);
        // size is the sum of Values, 8 + 8 + 2 = 18, and the score text shows it over 8.
        Assert.Equal(18, snake.size);
        Assert.Equal("18/8", level.scoreController.text.text);
        Assert.Equal("10/12", level.missionController.text.text);
        Assert.Contains("sound eat", Output);
    }

    [Fact]
    public void MissionDoneDrawsTheNextAndShowsThePlaceholder() {
        Start(LevelController.Difficulty.Normal, 3);
        // Completing mission 3 is expected to draw 5 from this list, reset the text to 0/5 and
        // move the placeholder's sortingOrder from -500 to 4.
        level.missionController.missions = new List<int> { 5 };
        Eat("Fraction1");
        Assert.Equal(-500, snake.empty1Spr.sortingOrder);
        Eat("Fraction2");
        Assert.Equal(11, level.missionController.startValue);
        Assert.Equal("0/5", level.missionController.text.text);
        Assert.Equal(4, snake.empty1Spr.sortingOrder);
    }

    [Fact]
    public void WrongPieceIsSpatAhead() {
        Start(LevelController.Difficulty.Normal, 3);
        Eat("Fraction2");
        Eat("Fraction4");
        // After 1 s the head is still on (7,4) and the rejected piece lies two cells ahead on
        // (9,4); only 1.75 s later does the head reach (8,4).
        Engine.Run(1f);
        AssertHead(7, 4, Snake.HeadDirection.Right);
        Assert.Equal(new[] { 8, 2 }, Values);
        Assert.Equal(10, snake.size);
        Assert.Equal(new Vector3(9, 4, 0), Board("Fraction4").transform.position);
        Assert.Contains("sound rejectPiece", Output);
        Engine.Run(1.75f);
        AssertHead(8, 4, Snake.HeadDirection.Right);
    }

    [Fact]
    public void TailBurstsWhenAWrongPieceStartsANewCircle() {
        Start(LevelController.Difficulty.Normal, 3);
        Eat("Fraction2");
        Eat("Fraction8");
        Engine.Run(0.5f);
        Assert.Equal(new[] { 8 }, Values);
        Assert.Equal(8, snake.size);
        Assert.Equal(2, level.livesController.currentLives);
        Assert.Contains("sound estorou", Output);
        Assert.True(Board("Fraction8").activeSelf);
        // The board is expected to be rearranged, so not every object stays on its parked (i, 7)
        // cell.
        Assert.NotEqual(Enumerable.Range(0, Scenes.boardTags.Length).Select(i => (i, 7)),
            level.boardObjects.Select(o => (Mathf.RoundToInt(o.transform.position.x), Mathf.RoundToInt(o.transform.position.y))));
    }

    [Fact]
    public void PowerUpGainsALife() {
        Start(LevelController.Difficulty.Normal, 8);
        Eat("PowerUp");
        Assert.Equal(4, level.livesController.currentLives);
        // Index 3 is the fourth heart, matching four lives.
        Assert.True(level.livesController.hearts[3].enabled);
        Assert.True(Board("PowerUp") == null);
        Assert.Contains("sound powerUp", Output);
    }

    [Fact]
    public void EnemyPushesBackAndHoldsUntilInput() {
        Start(LevelController.Difficulty.Normal, 8);
        Eat("Enemy");
        Engine.Run(1f);
        Assert.Equal(2, level.livesController.currentLives);
        Assert.Equal(new Vector3(5, 4, 0), snake.transform.position);
        Assert.Contains("animator Snake: Explode", Output);
        Step();
        // Without input the head stays on (5,4) facing Up; only the next input moves it.
        AssertHead(5, 4, Snake.HeadDirection.Up);
        Step("0 1");
        AssertHead(5, 5, Snake.HeadDirection.Up);
    }

    [Fact]
    public void WallCrashCostsALife() {
        Start(LevelController.Difficulty.Normal, 8);
        // Each Step moves one cell right from (5,4), so the fifth would reach x = 10, past the
        // last column 9; the head is expected back on (9,4).
        for (int i = 0; i < 5; i++) {
            Step();
        }
        Engine.Run(1f);
        Assert.Equal(2, level.livesController.currentLives);
        Assert.Equal(new Vector3(9, 4, 0), snake.transform.position);
        Assert.Contains("animator Snake: Crash", Output);
    }

    [Fact]
    public void BodyCrashCostsALife() {
        // Mission 100 keeps any mission from completing while the tail grows.
        Start(LevelController.Difficulty.Normal, 100);
        Eat("Fraction8");
        Eat("Fraction8");
        Eat("Fraction8");
        Park();
        Step("0 1");
        Step("-1 0");
        // Three eats leave the head on (8,4); up to (8,5), left to (7,5), then down into the body
        // on (7,4), so the head stays on (7,5) facing Left.
        Step("0 -1");
        Engine.Run(1f);
        Assert.Equal(2, level.livesController.currentLives);
        AssertHead(7, 5, Snake.HeadDirection.Left);
    }

    [Fact]
    public void LastLifeEndsTheGame() {
        Start(LevelController.Difficulty.Normal, 3);
        level.livesController.currentLives = 1;
        Eat("Fraction2");
        Eat("Fraction8");
        // 2.5 s lets the Die animation run through to the GameOver load.
        Engine.Run(2.5f);
        Assert.Contains("animator Snake: Die", Output);
        Assert.Contains("load scene GameOver", Output);
    }

    [Fact]
    public void FullCircleKeepsItsSpriteAndSpitsAWrongPiece() {
        Start(LevelController.Difficulty.Normal, 8);
        level.missionController.missions = new List<int> { 1 };
        Eat("Fraction8");
        // With mission 1, a single Fraction8 fills a circle, and every part is expected to show
        // the full sprite.
        Assert.All(snake.parts, p => Assert.Equal("full normal", p.spriteRenderer.sprite.name));
        Eat("Fraction4");
        Engine.Run(1f);
        Assert.Equal(new[] { 8, 8 }, Values);
        Assert.Equal(new Vector3(9, 4, 0), Board("Fraction4").transform.position);
    }
}
