/*
 * Drives the game end to end through Program's text commands (tap, click, key, pause, wait) and
 * single frames, and checks the printed lines and the state held by GameManagers, Player and
 * PlayerData. The constructor captures the console, seeds Random with 1 and builds the scene for a
 * 480 by 800 screen, so every test starts at the menu with the same circle sequence. The helpers
 * build on one another: Do runs commands, Aim steps frames until the ball faces a point, and Jump
 * and Die tap from there to land on the next circle or fly off. Parallel runs are turned off
 * because the scene, the console and the random state are shared statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Game.Core;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the scene through the start and runs its commands and frames, from one seed: a
/// level can stall where a large circle finds no place in view, as the game allows.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Collects everything the game and the stubs print, so tests can search the service, [sound]
    /// and [music] lines.
    /// </summary>
    private readonly StringWriter _output = new StringWriter();

    public GameTests()
    {
        // Redirecting before the build captures the menu's startup lines (music, ad, game center),
        // which MenuOpens checks.
        Console.SetOut(_output);
        // Seeding before the build makes the circle sizes, speeds and food repeat from run to run.
        UnityEngine.Random.InitState(1);
        Program.Build(480, 800);
    }

    private static string Do(params string[] commands)
    {
        // ToList makes every command run, in order, before the last command's result is taken.
        return commands.Select(Program.Do).ToList().Last();
    }

    private static CircleGroundLine Circle(int idx)
    {
        return GameManagers.inst.GetCircleByList(idx);
    }

    private static Vector2 Ball => Player.inst._transform.position;

    private static float Distance(Vector2 a, Vector3 b)
    {
        return (a - (Vector2) b).magnitude;
    }

    /// <summary>A circle's speed less its sprite's base speed: 230 for a radius of 0.8, 10 less for each 0.2 more.</summary>
    private static float SpeedBonus(CircleGroundLine cg)
    {
        // With a radius of 1.2 the base is 270 - 60 = 210, so a _speed of 240 gives a bonus of 30.
        return cg._speed - (270 - 50 * cg.Radius);
    }

    private static void StartRun()
    {
        Do("tap", "wait 1");
        Assert.True(GameManagers.inst.IsRun());
    }

    /// <summary>Frames until a launch from the ball's ring would fly at the point.</summary>
    private static void Aim(CircleGroundLine from, Vector2 point)
    {
        for (int i = 0; i < 600; i++)
        {
            // A launch is taken to go outward from the ring's center through the ball, so dir is
            // that heading and to is the heading still needed.
            Vector2 dir = (Ball - (Vector2) from.GetCenterPoint()).normalized;
            Vector2 to = (point - Ball).normalized;
            // A dot product above .995 between unit vectors means they are within about 5.7
            // degrees of each other.
            if (dir.x * to.x + dir.y * to.y > .995f)
            {
                return;
            }

            // Each frame lets the ball turn further round its ring; after 600 frames the helper
            // gives up.
            Program.Frame();
        }

        throw new Exception("the ring never turned the ball that way");
    }

    /// <summary>A jump from circle idx to the next, with food on the way when asked.</summary>
    private static void Jump(int idx, bool withFood)
    {
        CircleGroundLine from = Circle(idx), to = Circle(idx + 1);
        if (withFood)
        {
            Food food = GameManagers.inst.CreateFood();
            Vector2 center = from.GetCenterPoint();
            // The food sits on the from circle's rim, on the line toward the next center, so the
            // flight passes through it; both links are set so the food and its target circle refer
            // to each other.
            food._transform.position = center + ((Vector2) to.GetCenterPoint() - center).normalized * from.Radius;
            food._circleGroundLine = to;
            to._food = food;
        }

        Aim(from, to.GetCenterPoint());
        Do("tap", "wait 0.5");
        // Landing means resting inside the next ring, the ring's radius less the ball's from its
        // center, to three decimals.
        Assert.Equal(to.Radius - Player.inst._radius, Distance(Ball, to.GetCenterPoint()), 3);
    }

    /// <summary>A launch from circle idx straight out to the side, where no circle is.</summary>
    private static void Die(int idx)
    {
        Vector2 center = Circle(idx).GetCenterPoint();
        // The target is 100 units out on the side the center is on (left when x is negative), far
        // past any circle.
        Aim(Circle(idx), center + new Vector2(center.x < 0 ? -100 : 100, 0));
        Do("tap", "wait 0.5");
        Assert.Equal(GameState.GameOver, GameManagers.inst.gameState);
    }

    [Fact]
    public void MenuOpens()
    {
        Assert.Contains("view Menu ", Do("wait 0.1"));
        string output = _output.ToString();
        Assert.Contains("[music] UI/Bg", output);
        Assert.Contains("[ad] owner ad dialog asked: ad_rand_index", output);
        Assert.Contains("[game center] started", output);
        Assert.Contains("[game center] login asked; nobody signed in", output);
        // (0, -5.5) is the ball's menu position; HomeGoesBackToTheMenu checks the same point.
        Assert.Equal(new Vector2(0, -5.5f), Ball);
        Assert.Equal(GameManagers.inst.GetInitCameraOrthoSize(), Camera.main.orthographicSize);
    }

    [Fact]
    public void TapOffTheButtonsStartsOneGame()
    {
        Do("click rankBtn", "wait 0.5");
        // A menu button press must not start a game, so no circles exist yet.
        Assert.Equal(0, GameManagers.inst.CircleCount);
        Do("tap");
        CircleGroundLine first = Circle(0);
        Do("tap", "wait 1", "tap");
        // Later taps must neither restart the game nor cancel the ad dialog again: the first
        // circle is the same object and the cancel line appears once.
        Assert.Same(first, Circle(0));
        Assert.Single(_output.ToString().Split('\n'), line => line.StartsWith("[ad] owner ad dialog cancelled"));
        Assert.True(GameManagers.inst.IsRun());
    }

    [Theory]
    [InlineData("moreGameBtn", "[app store] more games asked")]
    [InlineData("rankBtn", "[game center] leaderboard asked with score 7;")]
    [InlineData("shareBtn", "[share] My best score is 7 ")]
    [InlineData("dingBtn", "[app store] rating page asked")]
    public void MenuButtonReachesItsService(string button, string expected)
    {
        // The max score is set first, so the leaderboard and share lines carry 7.
        PlayerData.inst.SetMaxScoreAndCombo(7, 0);
        Do("click " + button);
        // The click sound prints first, and the service's line must follow it directly.
        Assert.Contains("[sound] UI/btnclick\n" + expected, _output.ToString());
    }

    [Fact]
    public void SoundButtonTurnsSoundOffAndOn()
    {
        Do("click soundBtn");
        // The output ends with a newline, so [^2] is the last printed line and [^1] is empty.
        Assert.EndsWith("[music] stopped", _output.ToString().Split('\n')[^2]);
        Assert.Equal(0, PlayerPrefs.GetInt("sound", 1));
        _output.GetStringBuilder().Clear();
        Do("click rankBtn", "tap", "wait 1");
        GameManagers.inst.GameOver();
        Assert.DoesNotContain("[sound]", _output.ToString());
        // A fresh build, with sound set off by hand, checks that the button also turns sound back
        // on.
        Program.Build(480, 800);
        PlayerPrefs.SetInt("sound", 0);
        Do("click soundBtn");
        Assert.Equal(1, PlayerPrefs.GetInt("sound", 1));
        Assert.Contains("[music] UI/Bg", _output.ToString().Split('\n')[^2]);
    }

    [Fact]
    public void StartGamePlacesTheFirstCircleAndEntersRun()
    {
        Do("tap", "wait 0.1");
        Assert.Equal(new Vector2(0, -2), (Vector2) Circle(0).GetCenterPoint());
        // The game stays in GameState.None while the start runs; the run begins within the next
        // second.
        Assert.Equal(GameState.None, GameManagers.inst.gameState);
        string line = Do("wait 1");
        Assert.Contains("[screen] Run Main score 0 ", line);
        Assert.Contains(" view Main ", line);
        Assert.Equal(Circle(0).Radius - Player.inst._radius, Distance(Ball, Circle(0).GetCenterPoint()), 3);
    }

    [Theory]
    [InlineData("zh_CN.UTF-8", "水星")]
    [InlineData("fr_FR.UTF-8", "Mercury")]
    public void PlanetNamesFollowTheSystemLanguage(string lang, string name)
    {
        string before = Environment.GetEnvironmentVariable("LANG");
        Environment.SetEnvironmentVariable("LANG", lang);
        Do("tap");
        // LANG is read when the tap builds the circles, so it is restored right after.
        Environment.SetEnvironmentVariable("LANG", before);
        Assert.Equal(name, Circle(0)._text);
    }

    [Fact]
    public void CirclesChainInViewAndAreRecycledInTheSequenceOrder()
    {
        Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
        Do("tap", "wait 3");
        // A started game keeps 21 circles; the count is checked again after the passes.
        Assert.Equal(21, GameManagers.inst.CircleCount);
        // The camera is moved by hand here, so the ball, which would move it too, is hidden.
        Player.inst._transform.gameObject.SetActive(false);
        var labels = new SortedDictionary<int, string>();
        Transform camera = Camera.main.transform;
        for (int pass = 0; pass < 200 && !labels.ContainsValue("Pluto"); pass++)
        {
            for (int i = 0; i < GameManagers.inst.CircleCount; i++)
            {
                CircleGroundLine cg = Circle(i);
                labels[cg._idx] = cg._text;
                // The point on the circle's outer side, toward the screen edge its center is on,
                // must stay inside the middle 88 percent of the view's width.
                Vector3 side = cg.GetCenterPoint() + new Vector3(Math.Sign(cg.GetCenterPoint().x) * cg.Radius, 0, 0);
                Assert.InRange(Camera.main.WorldToViewportPoint(side).x, .06f, .94f);
                Assert.InRange(SpeedBonus(cg), .09f, 55.01f);
                if (i > 0)
                {
                    // Each pair of neighbours touches: their centers are exactly the sum of the
                    // radii apart.
                    Assert.Equal(cg.Radius + Circle(i - 1).Radius,
                        Distance(cg.GetCenterPoint(), Circle(i - 1).GetCenterPoint()), 3);
                    // The speed bonus never falls along the chain, allowing .001 for float error.
                    Assert.True(SpeedBonus(cg) >= SpeedBonus(Circle(i - 1)) - .001f);
                }
            }

            // Centering the camera on circle 10 of 21 lets the game recycle circles that left the
            // view and add new ones ahead.
            camera.position = new Vector3(0, Circle(GameManagers.inst.CircleCount / 2).GetCenterPoint().y, 0);
            Do("wait 0.5");
        }

        Do("wait 3");
        Assert.Equal(21, GameManagers.inst.CircleCount);

        // Keyed by _idx, the labels come out in sequence order; circles without a planet name have
        // empty text and are skipped.
        Assert.Equal(new[] {"Mercury", "Venus", "Earth", "Mars", "Ceres", "Jupiter", "Saturn", "Uranus", "Neptune", "Pluto"},
            labels.Values.Where(text => !string.IsNullOrEmpty(text)));
    }

    [Fact]
    public void FoodSitsAtTheEdgeOfAboutHalfTheCircles()
    {
        StartRun();
        // Circle 0 is left out; among the other 20, some but not all carry food.
        var fed = Enumerable.Range(1, 20).Select(Circle).Where(cg => cg._food != null).ToList();
        Assert.InRange(fed.Count, 1, 19);
        foreach (CircleGroundLine cg in fed)
        {
            Vector3 offset = cg._food._transform.position - cg.GetCenterPoint();
            Assert.Equal(0, offset.y, 3);
            // Food lies level with the center, 0.25 inside or outside the rim.
            Assert.Contains(Math.Round(Math.Abs(offset.x) - cg.Radius, 3), new[] {.25, -.25});
        }
    }

    [Fact]
    public void JumpEatsFoodAndLandsOnTheNextCircle()
    {
        StartRun();
        float cameraY = Camera.main.transform.position.y;
        Jump(0, true);
        // Leaving a circle turns its collider off.
        Assert.False(Circle(0)._collider.enabled);
        Do("wait 1");
        // The food eaten in flight is counted once the frames after the landing have run.
        Assert.Equal(1, PlayerData.inst._powCnt);
        Assert.True(Camera.main.transform.position.y > cameraY);
    }

    [Fact]
    public void LandingsScoreTheComboThatFoodGrows()
    {
        StartRun();
        Jump(0, true);
        // A landing after one food scores 1.
        Assert.Equal(1, PlayerData.inst.GetScore());
        Jump(1, true);
        string line = Do("wait 0.1");
        // The second fed landing scores 2, shown as combo x2 and +2.
        Assert.Equal(3, PlayerData.inst.GetScore());
        Assert.Contains("combo x2", line);
        Assert.Contains("+2", line);
        Jump(2, false);
        // A landing without food adds 1 and leaves the combo count at 2.
        Assert.Equal(4, PlayerData.inst.GetScore());
        Assert.Equal(2, PlayerData.inst.GetComboCnt());
    }

    [Fact]
    public void LeavingTheViewEndsTheRun()
    {
        StartRun();
        Jump(0, false);
        Die(1);
        Assert.Contains("[sound] UI/mazejump_failed", _output.ToString());
        Assert.False(Player.inst._transform.gameObject.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("maxScore"));
        Assert.Contains(" view Main+gameOver ", Do("wait 0.5"));
        // FindObjectsOfType returns only active objects, so every circle has been deactivated.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<CircleGroundLine>());
    }

    [Fact]
    public void ReplayStartsANewRunOnTheFirstCircle()
    {
        StartRun();
        Die(0);
        Do("wait 0.5", "click replayBtn");
        CircleGroundLine first = Circle(0);
        Assert.Equal(first.Radius - Player.inst._radius, Distance(Ball, first.GetCenterPoint()), 3);
        // The camera starts with its y at the top of the first circle.
        Assert.Equal(first.GetCenterPoint().y + first.Radius, Camera.main.transform.position.y);
        Assert.Equal(GameManagers.inst.GetInitCameraOrthoSize(), Camera.main.orthographicSize);
        // A replay, like the start, waits before the run begins.
        Assert.False(GameManagers.inst.IsRun());
        Assert.Contains("[screen] Run Main score 0 ", Do("wait 0.3"));
    }

    [Fact]
    public void ReviveGoesOnFromTheDeathCircleOnce()
    {
        StartRun();
        Jump(0, false);
        Die(1);
        Do("wait 0.5", "click reviveBtn");
        Assert.Equal(Circle(1).Radius - Player.inst._radius, Distance(Ball, Circle(1).GetCenterPoint()), 3);
        // Revive turns the colliders of the circles back on.
        Assert.True(Circle(0)._collider.enabled && Circle(1)._collider.enabled);
        Assert.Contains("[screen] Run Main score 1 ", Do("wait 0.3"));
        Die(1);
        Do("wait 0.5");
        // The second death offers no revive, so the button is hidden.
        Assert.Equal("no visible button reviveBtn", Do("click reviveBtn"));
    }

    [Fact]
    public void HomeGoesBackToTheMenu()
    {
        StartRun();
        Die(0);
        string line = Do("wait 0.5", "click homeBtn", "wait 0.3");
        Assert.Contains("[screen] None Menu ", line);
        Assert.Contains(" view Menu ", line);
        Assert.Equal(new Vector2(0, -5.5f), Ball);
        // A new run can start from the menu after going home.
        StartRun();
    }

    [Fact]
    public void PauseOpensOnlyInRun()
    {
        // In the menu the pause command opens nothing.
        Assert.DoesNotContain("pause", Do("pause", "wait 0.1"));
        StartRun();
        Assert.Contains(" view Main+pause ", Do("pause", "wait 0.1"));
        Vector2 ball = Ball;
        Do("wait 0.5");
        // While paused, half a second of frames leaves the ball in place.
        Assert.Equal(ball, Ball);
        Do("click continueBtn", "wait 0.5");
        Assert.NotEqual(ball, Ball);
    }

    [Theory]
    [InlineData(1080, 2340, 7.8f)]
    [InlineData(800, 800, 6f)]
    public void CameraFitsTheScreen(int width, int height, float size)
    {
        Program.Build(width, height);
        // A tall 1080 by 2340 screen and a square 800 by 800 one need different sizes, checked to
        // two decimals.
        Assert.Equal(size, Camera.main.orthographicSize, 2);
    }

    [Fact]
    public void KeyBLogsTheSecondCirclesOuterSide()
    {
        Assert.Contains("[screen] None Menu", Do("key B"));
        // In the menu no circles exist, so key B throws; the exception is logged and the frame
        // still prints its screen line.
        Assert.Contains("ArgumentOutOfRangeException", _output.ToString());
        StartRun();
        Vector3 side = Circle(1).GetCenterPoint();
        side.x += Math.Sign(side.x) * Circle(1).Radius;
        Do("key B");
        // In a run, key B prints the viewport x of circle 1's outer side on a line of its own.
        Assert.Contains(Camera.main.WorldToViewportPoint(side).x + "\n", _output.ToString());
    }
}
