// The example: starts one scene and does the host's part, reading input from standard input.
//   level easy|normal|hard [phone]   lines: empty or "X Y", one step each, then the state
//   logo                             the video plays to its end
//   gameover                         lines: yes, no, page
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args) {
        string scene = args.Length > 0 ? args[0] : "";
        if (scene == "level" && args.Length > 1 && Enum.TryParse(args[1], true, out LevelController.Difficulty difficulty)) {
            LevelController level = Scenes.StartLevel(difficulty, Array.IndexOf(args, "phone") > 1);
            Console.WriteLine(Scenes.State(level));
            string line;
            while (LevelController.Instance != null && (line = Console.ReadLine()) != null) {
                Scenes.Step(level, line);
                if (LevelController.Instance != null) Console.WriteLine(Scenes.State(level));
            }
        } else if (scene == "logo") {
            Engine.Run(Scenes.StartLogo().frameCount * Engine.frameTime);
        } else if (scene == "gameover") {
            GameOver gameOver = Scenes.StartGameOver();
            string line;
            while (gameOver != null && (line = Console.ReadLine()) != null) {
                Scenes.Press(gameOver, line.Trim());
            }
        } else {
            Console.Error.WriteLine("usage: level easy|normal|hard [phone] | logo | gameover");
            return 2;
        }
        return 0;
    }
}
