// Plays the Unity player's part: loads MainMenu, runs frames, feeds typed keys, mouse and pointer
// input, and prints what the screen shows. One command a line, until input ends or the game quits.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The same list is printed once at start and again after any command that cannot run.
    /// </summary>
    const string Usage = "commands: hold KEY, release KEY, press KEY, look DX DY, wait N, click NAME, hover NAME, slide NAME VALUE, show";

    public static void Main()
    {
        Boot();
        Console.WriteLine(Usage);
        string line;
        // QuitCalled is checked before the next read, so no line is consumed once the game has
        // quit; end of input also ends the loop.
        while (!Engine.QuitCalled && (line = Console.ReadLine()) != null)
            Execute(line);
        if (Engine.QuitCalled)
            Console.WriteLine("the game quit");
    }

    /// <summary>Starts the player anew on the main menu.</summary>
    public static void Boot()
    {
        // Show formats floats with the current culture, so the invariant one keeps a dot as the
        // decimal mark, as in 0.5 rather than 0,5.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The builders must be registered before the first frame, because loading looks the scene
        // name up among them and throws for an unknown one.
        Scenes.Register();
        // Reset clears objects, held keys, time scale and the quit flag, so Boot can start the
        // player again after a quit.
        Engine.Reset();
        SceneManager.LoadScene("MainMenu");
        // This first frame loads the scene asked for, then runs Start and the first updates, so
        // the menu is live before any command is read.
        Engine.Frame();
    }

    /// <summary>Runs one typed command. Every command but show and wait is followed by one frame.</summary>
    public static void Execute(string line)
    {
        // Words are split on single spaces with empty entries dropped, so repeated spaces are
        // harmless; tabs are not separators.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        // A missing argument stays null; every guard below then fails and the default case prints
        // the help.
        string argument = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            // A case whose when guard fails falls through to default, so a bad key name is
            // reported rather than ignored.
            case "hold" when Key(argument, out var key):
                Engine.Hold(key);
                Engine.Frame();
                break;
            case "release" when Key(argument, out var key):
                Engine.Release(key);
                Engine.Frame();
                break;
            // A press spans two frames: the key is held during the first and released during the
            // second, and held input moves on at the end of each frame.
            case "press" when Key(argument, out var key):
                Engine.Hold(key);
                Engine.Frame();
                Engine.Release(key);
                Engine.Frame();
                break;
            // The mouse move lasts a single frame, because Frame zeroes it after LateUpdate.
            case "look" when words.Length == 3 && Number(words[1], out var dx) && Number(words[2], out var dy):
                Engine.Look(dx, dy);
                Engine.Frame();
                break;
            // wait 0 runs no frame, and the loop stops early when a frame makes the game quit; a
            // negative or missing count falls to default.
            case "wait" when int.TryParse(argument, out var frames) && frames >= 0:
                for (int i = 0; i < frames && !Engine.QuitCalled; i++)
                    Engine.Frame();
                break;
            // Only buttons on active objects are found; pointer enter comes before pointer click,
            // then the button's own click handlers, all before the frame runs.
            case "click" when Active<Button>(argument) is Button button:
                Pointer(button, EventTriggerType.PointerEnter);
                Pointer(button, EventTriggerType.PointerClick);
                button.onClick.Invoke();
                Engine.Frame();
                break;
            case "hover" when Active<Button>(argument) is Button button:
                Pointer(button, EventTriggerType.PointerEnter);
                Engine.Frame();
                break;
            // Both a slider name that is on screen and a float third word are needed; otherwise
            // the command falls to default.
            case "slide" when words.Length == 3 && Active<Slider>(argument) is Slider slider && Number(words[2], out var value):
                slider.value = value;
                Engine.Frame();
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine($"cannot do '{line.Trim()}': {Usage}; keys: {string.Join(" ", Enum.GetNames<KeyCode>().Skip(1))}; buttons and sliders must be on screen");
                break;
        }
    }

    /// <summary>
    /// Enum.TryParse also accepts digits, so '5' would map to whatever value 5 is; the int check
    /// rejects that. Names are matched case-insensitively, and None is refused.
    /// </summary>
    static bool Key(string name, out KeyCode key) => Enum.TryParse(name, true, out key) && key != KeyCode.None && !int.TryParse(name, out _);

    static bool Number(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Matches by object name among components of active objects; with duplicate names the first
    /// object created wins, and a button on a hidden panel is not found.
    /// </summary>
    static T Active<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);

    static void Pointer(Button button, EventTriggerType type)
    {
        // A button without an EventTrigger takes no pointer events; click still invokes its
        // onClick.
        var trigger = button.GetComponent<EventTrigger>();
        if (trigger == null)
            return;
        // The matching entries are copied first, so a callback that edits the trigger list does
        // not break the loop.
        foreach (var entry in trigger.triggers.Where(e => e.eventID == type).ToArray())
            entry.callback.Invoke(new BaseEventData());
    }

    static void Show()
    {
        Console.WriteLine($"scene {SceneManager.GetActiveScene().name}, timeScale {Time.timeScale}, cursor {Cursor.lockState}{(Cursor.visible ? " visible" : " hidden")}");
        var player = UnityEngine.Object.FindObjectOfType<PlayerController>();
        if (player != null)
        {
            var camera = player.CameraPivot;
            // eulerAngles gives 0 to 360, so a pitch above 180 is shown as negative: 350 becomes
            // -10. Adding 0f turns -0 into 0, so '-0' is not printed.
            float pitch = camera.localRotation.eulerAngles.x;
            Console.WriteLine($"player at {player.transform.position}, velocity {player.Body.velocity}, grounded {player.IsGrounded}, " +
                $"yaw {player.transform.eulerAngles.y:0.#}, pitch {(pitch > 180f ? pitch - 360f : pitch) + 0f:0.#}, fov {camera.GetComponent<Camera>().fieldOfView:0.#}");
            var grapple = player.GetComponent<GrappleGun>();
            // Point 1 of the rope line is shown as the hook point.
            Console.WriteLine(grapple.IsAttached
                ? $"grapple attached at {grapple.RopeLine.GetPosition(1)}, rope drawn {grapple.RopeLine.enabled}"
                : $"grapple not attached, rope drawn {grapple.RopeLine.enabled}");
        }
        var ui = UnityEngine.Object.FindObjectOfType<UIManager>();
        // The menu scene, as built, sets no ChaseTarget, so no pursuer line is printed there.
        if (ui?.ChaseTarget != null)
        {
            // The pursuer is reached through the manager because FindObjectOfType skips it while
            // its object is inactive; activeSelf tells the two states apart.
            var pursuer = ui.ChaseTarget;
            Console.WriteLine($"pursuer {(pursuer.gameObject.activeSelf ? "out" : "waiting")} at {pursuer.transform.position}, " +
                $"distance {pursuer.DistanceToTarget:0.00}, caught {pursuer.IsCaught}");
        }
        // Every SpriteRenderer on an active object is listed as a particle.
        foreach (var particle in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>())
            Console.WriteLine($"particle at {particle.transform.position}, alpha {particle.color.a:0.00}, scale {particle.transform.localScale.x:0.00}");
        // Only objects under Canvas are listed, in creation order, so a child follows its parent
        // as the scenes build them; inactive panels and their contents are skipped.
        foreach (var item in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => Depth(t) > 0))
        {
            // When an object has several of these, text wins over slider, and slider over button.
            string shown = item.GetComponent<TMP_Text>() is TMP_Text text ? $": \"{text.text}\""
                : item.GetComponent<Slider>() is Slider slider ? $" = {slider.value:0.##}"
                : item.GetComponent<Button>() != null ? " [button]" : "";
            Console.WriteLine($"{new string(' ', 2 * Depth(item))}{item.name}{shown}");
        }
    }

    /// <summary>How deep the object stands under "Canvas"; 0 when it is not under it.</summary>
    static int Depth(Transform item)
    {
        // Depth counts the steps up to Canvas: BtnPlay under MainMenuPanel under Canvas gives 2,
        // so four spaces of indent; Canvas itself gives 0 and is left out.
        int depth = 0;
        for (var t = item.parent; t != null; t = t.parent, depth++)
            if (t.name == "Canvas")
                return depth + 1;
        return 0;
    }
}
