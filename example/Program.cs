// The start: does the host's part that Unity would. It builds the scene that the scene file would hold,
// runs frames at 60 a second and reads commands from standard input, one a line:
//   wait SECONDS | tap | click NAME | key K | pause | resume
// After each command it prints one screen line. Arguments: the screen size, 480x800 unless given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Scripts.Game.Core;
using Assets.Scripts.Game.UI;
using FairyGUI;
using UnityEngine;
using UnityEngine.U2D;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        // The screen size is read as WIDTHxHEIGHT. For example, "480x800" splits into 480 and 800.
        // A part that is not a number makes int.Parse throw.
        string[] size = (args.Length > 0 ? args[0] : "480x800").Split('x');
        Build(int.Parse(size[0]), int.Parse(size[1]));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Do(line));
        }
    }

    /// <summary>The scene, with the serialized fields a scene sets, and its first frame.</summary>
    public static void Build(int width, int height)
    {
        EngineLoop.Reset();
        Screen.width = width;
        Screen.height = height;
        // The camera is created first because Player and BgManager look up Camera.main in their
        // Awake methods.
        new GameObject("Main Camera").AddComponent<Camera>().orthographicSize = 6;
        var circleAndFood = new GameObject("CircleAndFood");
        Add<BgManager>("Bg", 0, 0);
        Add<MenuStartBg>("MenuStartBg", 0, -4);
        Add<Player>("Player", 0, -5.5f);
        var gameManagers = Add<GameManagers>("GameManagers", 0, 0);
        // The private fields are set by reflection. A misspelt name makes GetField return null,
        // and the SetValue call then throws.
        Set(gameManagers, "_spriteAltas", Resources.Load<SpriteAtlas>("Atlas/Game"));
        gameManagers._circleAndFoodTransform = circleAndFood.transform;
        gameManagers._firstCirclePos = new Vector2(0, -2);
        Set(Add<MenuUI>("MenuUI", 0, 0), "_uiPanel", Panel("Menu"));
        Set(Add<MainUI>("MainUI", 0, 0), "_uiPanel", Panel("Main"));
        // One frame runs before any command, so the first screen line already shows the started
        // scene.
        Frame();
    }

    private static T Add<T>(string name, float x, float y) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y, 0);
        return go.AddComponent<T>();
    }

    private static UIPanel Panel(string view)
    {
        var panel = new GameObject(view + "Panel").AddComponent<UIPanel>();
        panel.componentName = view;
        return panel;
    }

    private static void Set(object component, string field, object value)
    {
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }

    public static void Frame()
    {
        // Time advances in a fixed step of 1/60 of a second, so runs repeat exactly with the same
        // input.
        EngineLoop.Frame(1f / 60);
    }

    /// <summary>Runs one command and returns the screen line, or what was wrong with the command.</summary>
    public static string Do(string command)
    {
        // The limit of 2 keeps everything after the first space as one argument, so a button name
        // with spaces still matches.
        string[] words = command.Trim().Split(' ', 2);
        switch (words[0])
        {
            // The invariant culture reads "0.5" the same way in every locale. A wait of 0.5 runs
            // 30 frames, a wait of 0.01 rounds up to 1 frame, and a negative wait runs none.
            case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                for (int i = (int) Math.Round(seconds * 60); i > 0; i--)
                {
                    Frame();
                }

                break;
            case "tap":
                Input.mouseDown = true;
                Frame();
                break;
            case "click" when words.Length == 2:
                // Only buttons on stage are searched, including their parents' visibility. The
                // first match by name over all panels is clicked.
                GButton button = OnStage().OfType<GButton>().FirstOrDefault(b => b.name == words[1]);
                if (button == null)
                {
                    return "no visible button " + words[1];
                }

                Input.mouseDown = true;
                // Player ignores a press while isTouchOnUI is true, so the click does not also
                // launch the ball. The flag is cleared after the frame.
                Stage.isTouchOnUI = true;
                button.Click();
                Frame();
                Stage.isTouchOnUI = false;
                break;
            // The key name is matched without regard to case.
            case "key" when words.Length == 2 && Enum.TryParse(words[1], true, out KeyCode key):
                Input.keyDown = key;
                Frame();
                break;
            case "pause":
            case "resume":
                // Pause and resume run no frame. They only send true or false to every object.
                EngineLoop.SendToAll("OnApplicationPause", words[0] == "pause");
                break;
            default:
                // A command whose guard fails also ends here, such as "wait abc" or "click" with
                // no name.
                return "unknown command: " + command + " (wait SECONDS, tap, click NAME, key K, pause, resume)";
        }

        return ScreenLine();
    }

    /// <summary>The UI objects on screen, in every panel's view.</summary>
    private static IEnumerable<GObject> OnStage()
    {
        return Object.FindObjectsOfType<UIPanel>().SelectMany(panel => All(panel.ui)).Where(ui => ui.onStage);
    }

    private static IEnumerable<GObject> All(GObject view)
    {
        // A view comes first, then all its descendants depth first.
        return new[] {view}.Concat((view as GComponent)?.children.SelectMany(All) ?? Enumerable.Empty<GObject>());
    }

    /// <summary>The views and dialogs on screen.</summary>
    public static string Views()
    {
        // The names are joined with "+", root views and nested dialogs alike.
        return string.Join("+", OnStage().OfType<GComponent>().Select(view => view.name));
    }

    public static string ScreenLine()
    {
        GameManagers gameManagers = GameManagers.inst;
        PlayerData data = PlayerData.inst;
        Camera camera = Camera.main;
        // Only rings whose center lies inside the viewport, from 0 to 1 on both axes, are listed.
        var circles = Object.FindObjectsOfType<CircleGroundLine>().Where(cg =>
        {
            Vector3 view = camera.WorldToViewportPoint(cg.GetCenterPoint());
            return view.x >= 0 && view.x <= 1 && view.y >= 0 && view.y <= 1;
        }).Select(cg => "cg" + cg._idx + cg.GetCenterPoint() + cg._text);
        var popups = Object.FindObjectsOfType<Combo>().Select(combo => combo._text)
            .Concat(Object.FindObjectsOfType<ShowScore>().Select(score => score._text));
        Transform player = Player.inst._transform;
        // The invariant culture keeps the decimal points the same on every machine, and the camera
        // size is printed with two decimals.
        return string.Format(CultureInfo.InvariantCulture,
            "[screen] {0} {1} score {2} best {3} combo {4} pow {5} view {6} player {7} camera {8} size {9:F2} circles {10} popups {11}",
            gameManagers.gameState, gameManagers.IsMenuScreen() ? "Menu" : "Main", data.GetScore(),
            data.GetMaxScore(), data.GetComboCnt(), data._powCnt, Views(),
            player.gameObject.activeSelf ? player.position.ToString() : "hidden", camera.transform.position,
            camera.orthographicSize, string.Join(" ", circles), string.Join(" ", popups));
    }
}
