/*
 * Drives Ball Catch through Scene's text lines and checks its screen, saved values and console
 * output, one behaviour per test. The constructor gives each test its own temporary prefs file
 * through PLAYERPREFS, points WWW_HOST at a local port that is released before use, so the version
 * check gets an error, and captures the console so OpenURL lines can be read back. Start writes
 * the saved values before building the scene. Play steers the catcher with arrow keys toward or
 * away from the newest ball and waits until that ball leaves the scene, and Serve answers one
 * version request from a background listener. Tests run one at a time because Player, Time, Input
 * and Application keep static state and environment variables are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh empty temporary file.
    /// </summary>
    readonly string prefs = Path.GetTempFileName();
    readonly StringWriter output = new();

    public GameTests()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS", prefs);
        // FreePort stops its listener before returning, so the request sent to this port fails
        // unless a test calls Serve, which replaces WWW_HOST.
        Environment.SetEnvironmentVariable("WWW_HOST", "http://127.0.0.1:" + FreePort()); // no version server
        Application.platform = RuntimePlatform.LinuxPlayer;
        // Console output is never restored, so whatever the game prints stays in output and can be
        // searched by the OpenURL tests.
        Console.SetOut(output);
    }

    // Starts the game on these saved values, then runs these lines.
    Scene Start(string saved = "", params string[] lines)
    {
        // Spaces become newlines, giving the one key=value pair per line that PlayerPrefs.Load
        // splits on '='; the default empty string writes an empty file, which loads as no saved
        // values.
        File.WriteAllText(prefs, saved.Replace(' ', '\n'));
        var s = new Scene();
        Run(s, lines);
        return s;
    }

    static void Run(Scene s, params string[] lines) => Array.ForEach(lines, s.Run);

    string Saved => File.ReadAllText(prefs);
    static void Shows(Scene s, params string[] shown) => Array.ForEach(shown, t => Assert.Contains(t, s.Screen()));
    /// <summary>
    /// Takes the last ball in the scene list, which is the newest clone; the ball prefab itself was
    /// removed from the scene and is never returned.
    /// </summary>
    static GameObject Ball() => Player.scene.LastOrDefault(g => g.GetComponent<ballCollision>() != null);
    static float X(Scene s) => s.Catcher.transform.position.x;

    static void Until(Scene s, Func<bool> done)
    {
        // "wait 0" rounds to zero frames and is raised to one, so this steps at most 300 frames,
        // which is 5 s of game time at timeScale 1.
        for (int i = 0; i < 300 && !done(); i++) s.Run("wait 0");
    }

    // Moves the catcher under the next ball, or away from it, with the arrow keys, and lets the ball fall.
    static void Play(Scene s, bool catchIt)
    {
        Until(s, () => Ball() != null);
        var ball = Ball();
        // To miss, the target is 4 units toward the centre: a ball at x 2 gives -2 and one at -1
        // gives 3, well past the 1.25 the two box colliders need to overlap.
        float x = ball.transform.position.x, to = catchIt ? x : x > 0 ? x - 4 : x + 4;
        // Each bare arrow line holds the key for exactly one frame; steering stops within 0.5 of
        // the target or after 60 frames.
        for (int i = 0; i < 60 && Math.Abs(X(s) - to) > 0.5f; i++) s.Run(to < X(s) ? "LeftArrow" : "RightArrow");
        Until(s, () => !Player.scene.Contains(ball));
        s.Run("wait 0");
    }

    [Fact]
    public void StartRestoresWhatWasSaved()
    {
        Shows(Start("money=7 ignoremissed=2 halfspeed=12 highscore=4 highscore_pu=9 puMode=1"),
            "Highscore: 9  money: $7  ignoreMissed: 2  halfSpeed: 12 s");
    }

    [Fact]
    public void ArrowKeysMoveTheCatcherAroundTheEdges()
    {
        // Holding LeftArrow for 0.5 s (30 frames) must leave the catcher between 9 and 11, on the
        // right side, and 6 frames of RightArrow then put it between -11 and -9, on the left.
        var s = Start("", "LeftArrow 0.5");
        Assert.InRange(X(s), 9, 11);
        s.Run("RightArrow 0.1");
        Assert.InRange(X(s), -11, -9);
    }

    [Fact]
    public void OnScreenArrowsKeepGoingUntilStop()
    {
        var s = Start("", "StartGoingRight", "wait 0.2", "Stop");
        float x = X(s);
        Assert.InRange(x, 5, 6);
        s.Run("wait 0.2");
        Assert.Equal(x, X(s));
        // Clicks run no frames, so no frame runs between these two clicks, yet the catcher must
        // already be left of where it stopped.
        Run(s, "StartGoingLeft", "Stop");
        Assert.True(X(s) < x);
    }

    [Fact]
    public void StartButtonDropsABallOfRandomColourEvery1_5s()
    {
        var s = Start("", "StartGameButtonClick");
        var first = Ball();
        float spawned = Time.time;
        Play(s, true);
        Until(s, () => Ball() != null);
        // Game time advances 1/60 s per frame, so the gap between the two spawns is checked to two
        // decimals.
        Assert.Equal(1.5f, Time.time - spawned, 2);
        s.Run("wait 0");
        Assert.NotEqual(first.GetComponent<SpriteRenderer>().color, Ball().GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void CatchRaisesScoreAndMoneyAndSpeedsUpTheNextBalls()
    {
        var s = Start("", "Space");
        Play(s, true);
        Shows(s, "score: 1");
        Assert.Equal("$1", s.Catcher.moneyDisplay.text);
        Until(s, () => Ball() != null);
        // After one catch the next ball's gravityScale must be 1.3 instead of the default 1.
        Assert.Equal(1.3f, Ball().GetComponent<Rigidbody2D>().gravityScale);
    }

    [Fact]
    public void MissEndsTheRoundAndKeepsTheHighscore()
    {
        var s = Start("", "Space");
        Play(s, true);
        Play(s, false);
        // Texts are joined by two spaces, so this checks the score display followed directly by
        // the highscore display.
        Shows(s, "score: 0  highscore: Highscore: 1");
        Assert.Contains("money=1", Saved);
        // 2 s (120 frames) without a new ball shows that the round has stopped dropping balls.
        s.Run("wait 2");
        Assert.Null(Ball());
    }

    [Fact]
    public void IgnoreMissedKeepsTheRoundGoingUntilTheLastIsUsed()
    {
        // The first miss drops the shown count to 0 while the saved count stays 1; the saved value
        // reaches 0 only after the second miss, which ends the round.
        var s = Start("ignoremissed=1 puMode=1", "Space");
        Play(s, false);
        Shows(s, "ignoreMissed: 0");
        Assert.Contains("ignoremissed=1", Saved);
        Play(s, false);
        Assert.Contains("ignoremissed=0", Saved);
        s.Run("wait 2");
        Assert.Null(Ball());
    }

    [Fact]
    public void HighscoreIsKeptPerModeAndOnlyWhenBeaten()
    {
        var s = Start("highscore=5 highscore_pu=2");
        // 3 does not beat the normal mode's 5, but after ChangeMode it beats the power-up mode's
        // 2, so only highscore_pu changes.
        s.Catcher.CheckHighscore(3);
        s.Catcher.ChangeMode();
        s.Catcher.CheckHighscore(3);
        Assert.Contains("highscore=5", Saved);
        Assert.Contains("highscore_pu=3", Saved);
    }

    [Fact]
    public void ChangeModeShowsMoneyPowerUpsAndThatModesHighscore()
    {
        var s = Start("highscore=3 highscore_pu=8 money=2");
        // Without puMode saved, the game starts in normal mode, where the money display is hidden.
        Assert.DoesNotContain("money:", s.Screen());
        Run(s, "Escape", "ChangeMode");
        Shows(s, "Highscore: 8  money: $2", "[puMiss BuyIgnoreMissed]  [puSlow HalfSpeedControl]");
        s.Run("ChangeMode");
        Assert.DoesNotContain("puMiss", s.Screen());
        Shows(s, "Highscore: 3");
    }

    [Fact]
    public void BuyIgnoreMissedFor5AndNothingWithTooLittleMoney()
    {
        // The first purchase takes 5 of the 9, leaving 4, so the second purchase and the
        // half-speed purchase change nothing.
        var s = Start("money=9 puMode=1", "BuyIgnoreMissed");
        Assert.Contains("ignoremissed=1", Saved);
        Run(s, "BuyIgnoreMissed", "HalfSpeedControl");
        Shows(s, "money: $4  ignoreMissed: 1  halfSpeed: OFF");
    }

    [Fact]
    public void HalfSpeedFor50HalvesTheFallDuringPowerUpRounds()
    {
        // 100 minus 50 leaves 50, and 30 s of half speed is shown while no round is running.
        var s = Start("money=100 puMode=1", "HalfSpeedControl", "wait 1.5");
        Shows(s, "money: $50  ignoreMissed: 0  halfSpeed: 30 s");
        s.Run("Space");
        Play(s, true);
        Shows(s, "halfSpeed: 2");
        Until(s, () => Ball() != null);
        Assert.Equal(1.3f / 2, Ball().GetComponent<Rigidbody2D>().gravityScale);
        Play(s, false); // the next ball falls as the round ends
        Assert.Null(Ball());
        // Buying again with the last 50 adds to the seconds that were left, so after one second of
        // play the display reads 56 rather than at most 30.
        Run(s, "HalfSpeedControl", "Space", "wait 1");
        Shows(s, "halfSpeed: 56 s");
    }

    [Fact]
    public void HalfSpeedSecondsRunOutToOff()
    {
        var s = Start("halfspeed=2 puMode=1", "Space");
        Play(s, false);
        Run(s, "Space", "wait 1.1");
        Shows(s, "halfSpeed: OFF");
    }

    [Fact]
    public void PauseStopsTimeAndShowsTheMenu()
    {
        var s = Start("", "Space", "Escape");
        // Escape pauses the game; with timeScale 0, deltaTime is 0, so a second of frames leaves
        // the ball where it was.
        float y = Ball().transform.position.y;
        s.Run("wait 1");
        Assert.Equal(y, Ball().transform.position.y);
        Shows(s, "[resume PauseGame]  [quit QuitGame]  [change ChangeMode]  [howtoplay OpenGameManual]");
        s.Run("PauseGame");
        Assert.DoesNotContain("resume", s.Screen());
        s.Run("wait 0.1");
        Assert.True(Ball().transform.position.y < y);
        // On WebGL the pause menu must not offer the quit button.
        Application.platform = RuntimePlatform.WebGLPlayer;
        s.Run("Escape");
        Assert.DoesNotContain("quit", s.Screen());
    }

    [Fact]
    public void QuitSavesAndEnds()
    {
        var s = Start("", "Space");
        Play(s, true);
        Run(s, "Escape", "QuitGame");
        Assert.True(Application.quitting);
        // Program calls Player.Quit after its loop ends, which sends OnApplicationQuit to each
        // script; the saved values are checked only after that.
        Player.Quit();
        Assert.All(new[] { "highscore=1", "money=1", "puMode=0" }, saved => Assert.Contains(saved, Saved));
    }

    [Fact]
    public void HowToPlayOpensTheLocalManualElseTheOnlineOne()
    {
        var s = Start("", "Escape", "OpenGameManual");
        Assert.Contains("OpenURL https://games.example/manuals/ballcatch.html", output.ToString());
        // A manual.html in the current directory must make OpenGameManual open that file instead
        // of the online page.
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "manual.html"), "");
        Directory.SetCurrentDirectory(folder);
        s.Run("OpenGameManual");
        Assert.Contains("OpenURL file:///" + folder + "/manual.html", output.ToString());
    }

    static int FreePort()
    {
        // Port 0 lets the system choose a free port, which is read back and released.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    // Serves the latest version once, as the game's server does.
    static void Serve(string version)
    {
        string host = "http://127.0.0.1:" + FreePort();
        var server = new HttpListener();
        server.Prefixes.Add(host + "/");
        server.Start();
        // The listener answers a single request on a background task, then stops, so each Serve
        // covers one game start.
        Task.Run(() =>
        {
            var context = server.GetContext();
            // Only the version file's path gets the version text; any other path gets 404.
            if (context.Request.Url.AbsolutePath != "/versions/ballcatch.txt") context.Response.StatusCode = 404;
            else context.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes(version));
            context.Response.Close();
            server.Stop();
        });
        Environment.SetEnvironmentVariable("WWW_HOST", host);
    }

    [Fact]
    public void NewerVersionShowsTheUpdateDialogUntilNo()
    {
        Serve("1.1");
        var s = Start();
        Shows(s, "versions: Current version: 1.0 / Latest version: 1.1  [yes yesClick]  [no noClick]");
        Assert.DoesNotContain("loading", s.Screen());
        // While the update dialog is shown, Escape must not open the pause menu; after noClick it
        // does.
        s.Run("Escape");
        Assert.DoesNotContain("resume", s.Screen());
        s.Run("noClick");
        Assert.DoesNotContain("versions", s.Screen());
        s.Run("Escape");
        Shows(s, "resume");
    }

    [Theory]
    [InlineData("1.0", RuntimePlatform.LinuxPlayer)]
    [InlineData("1.1", RuntimePlatform.WebGLPlayer)]
    [InlineData(null, RuntimePlatform.LinuxPlayer)]
    public void SameVersionWebGLOrNoAnswerShowNoDialog(string version, RuntimePlatform platform)
    {
        // With no version, nothing is served and the request to the released port fails.
        if (version != null) Serve(version);
        Application.platform = platform;
        var screen = Start().Screen();
        Assert.DoesNotContain("versions", screen);
        Assert.DoesNotContain("loading", screen);
    }

    /// <summary>
    /// Each row gives a platform and data folder with the file name that yesClick must open; spaces
    /// in the Windows name appear as %20.
    /// </summary>
    [Theory]
    [InlineData(RuntimePlatform.Android, "/game/example_Data", "BallCatch_1.1.apk")]
    [InlineData(RuntimePlatform.WindowsPlayer, "/game/example_Data", "BallCatch%201.1%20Windows.zip")]
    [InlineData(RuntimePlatform.WindowsEditor, "/game/BallCatch_Data", "BallCatch_1.1_setup.exe")]
    public void YesOpensThePlatformsDownloadAndQuits(RuntimePlatform platform, string dataPath, string download)
    {
        Serve("1.1");
        Application.platform = platform;
        Application.dataPath = dataPath;
        Start().Run("yesClick");
        Assert.Contains("OpenURL https://games.example/games/download/" + download, output.ToString());
        Assert.True(Application.quitting);
    }
}
