// The Unity player's part for Ball Catch: lays out the game's scene as the editor sets it, runs its frames,
// and takes keys, waits and button clicks (README.md lists the lines).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// Kept public so the tests and Screen can read the catcher's position and displays and call
    /// its methods directly.
    /// </summary>
    public ct_movement Catcher;
    public updateScript Menu;
    /// <summary>
    /// Each button is paired with the action it runs; Click and Screen identify a button by that
    /// action's method name, not by the object's name.
    /// </summary>
    readonly List<(Button button, Action click)> buttons = new();

    public Scene()
    {
        Player.Begin();
        var ball = new GameObject("ball");
        // Taken out of the scene list, so the player never moves it or calls its scripts; only
        // clones made by Instantiate enter the scene.
        Player.scene.Remove(ball); // a prefab, not in the scene
        ball.AddComponent<Rigidbody2D>();
        ball.AddComponent<SpriteRenderer>();
        ball.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        ball.AddComponent<ballCollision>();

        var catcher = new GameObject("catching_thing");
        // With the catcher's 2 by 0.5 collider and the ball's 0.5 by 0.5, they overlap when their
        // centres are less than 1.25 apart in x and 0.5 in y.
        catcher.transform.position = new Vector3(0, -3.3f, 0);
        catcher.AddComponent<BoxCollider2D>().size = new Vector2(2, 0.5f);
        Catcher = catcher.AddComponent<ct_movement>();
        Catcher.BallPrefab = ball;
        Catcher.ScoreDisplay = AddText("score", "0");
        Catcher.HighscoreDisplay = AddText("highscore", "");
        Catcher.moneyDisplay = AddText("money", "");
        Catcher.puMiss = AddButton("puMiss", Catcher.BuyIgnoreMissed).gameObject;
        Catcher.puMissText = AddText("ignoreMissed", "0", Catcher.puMiss);
        Catcher.puSlow = AddButton("puSlow", Catcher.HalfSpeedControl).gameObject;
        Catcher.puSlowText = AddText("halfSpeed", "OFF", Catcher.puSlow);

        Menu = new GameObject("canvas").AddComponent<updateScript>();
        Menu.updater = new GameObject("updater");
        Menu.versions = AddText("versions", "", Menu.updater);
        Menu.yes = AddButton("yes", Menu.yesClick, Menu.updater);
        Menu.no = AddButton("no", Menu.noClick, Menu.updater);
        Menu.loading = AddText("loading", "Loading...");
        Menu.resume = AddButton("resume", Menu.PauseGame);
        Menu.quit = AddButton("quit", Catcher.QuitGame);
        Menu.change = AddButton("change", Catcher.ChangeMode);
        Menu.howtoplay = AddButton("howtoplay", Catcher.OpenGameManual);
        AddButton("pause", Menu.PauseGame);
        AddButton("start", Catcher.StartGameButtonClick);
        AddButton("left", Catcher.StartGoingLeft);
        AddButton("right", Catcher.StartGoingRight);
        AddButton("stop", Catcher.Stop);
        // 0.03 s times 60 is 1.8, which rounds to 2 frames.
        Run("wait 0.03"); // Start, and the update check's answer
    }

    Text AddText(string name, string text, GameObject parent = null)
    {
        var component = Add<Text>(name, parent);
        component.text = text;
        return component;
    }

    Button AddButton(string name, Action click, GameObject parent = null)
    {
        var button = Add<Button>(name, parent);
        buttons.Add((button, click));
        return button;
    }

    static T Add<T>(string name, GameObject parent) where T : Component, new()
    {
        var component = new GameObject(name).AddComponent<T>();
        // Top-level objects get a null parent, which ends Shown's walk up the parents.
        component.transform.parent = parent?.transform;
        return component;
    }

    public void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // A first word that names a KeyCode holds that key, "wait" only passes time, and any other
        // word is taken as a button's click method.
        bool key = Enum.TryParse(words[0], out KeyCode code);
        if (!key && words[0] != "wait") { Click(words[0]); return; }
        // Seconds become frames at 60 per second, at least one: "LeftArrow" alone is 1 frame,
        // "wait 0.5" is 30.
        int frames = Math.Max(1, (int)Math.Round(float.Parse(words.ElementAtOrDefault(1) ?? "0") * 60));
        for (int i = 0; i < frames && !Application.quitting; i++)
        {
            // The key counts as held on every frame of the line but as pressed down only on the
            // first, so GetKeyDown fires once per line.
            if (key) Input.held.Add(code);
            if (key && i == 0) Input.down.Add(code);
            Player.Frame();
            // Cleared after each frame so the press is seen by one frame only.
            Input.down.Clear();
        }
        // The key is released when the line ends, so the next line starts with no keys held.
        Input.held.Clear();
    }

    void Click(string method)
    {
        // The first shown button whose action has this name runs; resume and pause both run
        // PauseGame, so whichever of them is shown is clicked.
        var shown = buttons.FirstOrDefault(b => b.click.Method.Name == method && Shown(b.button));
        if (shown.click == null) Console.WriteLine("No button for " + method + " is shown");
        else shown.click();
    }

    static bool Shown(Component c)
    {
        // An object counts as hidden when its own scale or any parent's scale is zero.
        for (var t = c.transform; t != null; t = t.parent)
            if (t.localScale == Vector3.zero) return false;
        return true;
    }

    public string Screen()
    {
        // The catcher comes first, followed by each ball clone in the scene; the prefab is not
        // listed because it is not in the scene.
        var objects = Player.scene.Where(g => g.GetComponent<ballCollision>() != null).Prepend(Catcher.gameObject);
        var texts = Player.scene.Select(g => g.GetComponent<Text>()).Where(t => t != null && Shown(t));
        // Parts are joined by two spaces, and newlines in a text become " / " so the screen stays
        // on one line.
        return string.Join("  ", objects.Select(g => $"{g.name} ({g.transform.position.x:0.00}, {g.transform.position.y:0.00})")
            .Concat(texts.Select(t => t.gameObject.name + ": " + t.text.Replace(Environment.NewLine, " / ")))
            .Concat(buttons.Where(b => Shown(b.button)).Select(b => $"[{b.button.gameObject.name} {b.click.Method.Name}]")));
    }
}
