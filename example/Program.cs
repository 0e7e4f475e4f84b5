// The host's part: builds the assets and the two scenes on the engine stand-in, loads scene 0 for
// the page at PAGE_URL, then runs frames on commands typed one a line and prints what a player would
// see and hear. Art and sounds are blank placeholders with names.
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Printed to standard error when the argument count is wrong, and to standard output for an
    /// unknown or malformed command.
    /// </summary>
    const string Usage = "usage: dotnet run --project example -- PAGE_URL\n"
        + "commands: hover NAME | click NAME | key KEY [SECONDS] | wait SECONDS | show [NAME]";
    /// <summary>
    /// Build registers this name in Host.Shaders so Shader.Find returns a shader for it, and
    /// BuildGame passes it to materials.Get for the wheel's material.
    /// </summary>
    public const string MotionShader = "Hidden/Post FX/Motion Blur";

    public static int Main(string[] args)
    {
        // Exactly one argument, the page address, is accepted; anything else exits with code 1
        // before any scene is built.
        if (args.Length != 1)
        {
            Console.Error.WriteLine(Usage);
            return 1;
        }
        // Disposed when Main returns, which happens after the command loop ends.
        using var materials = new MaterialFactory();
        Build(args[0], materials);
        // This only marks scene 0 as pending. The first frame swaps it in and sends Awake,
        // OnEnable and Start. The second frame runs another Update and carries out any scene load
        // that was requested during the first.
        SceneManager.LoadScene(0);
        Host.Frame();
        Host.Frame();
        // Prints the trace of both startup frames before the first command is read.
        Print();
        string line;
        // The loop stops when the game calls Application.Quit, which sets Host.Quit, or when
        // standard input ends.
        while (!Host.Quit && (line = Console.ReadLine()) != null)
        {
            // Words are split on spaces only. Repeated spaces give no empty words, but a tab stays
            // inside a word.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped without running a frame or
            // printing anything.
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            // With piped input each command is echoed, so the transcript shows the command above
            // the trace it produced.
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            Run(words);
            Print();
        }
        return 0;
    }

    static void Print()
    {
        // Each trace line is printed once and then dropped, so every Print shows only what
        // happened since the one before.
        Host.Trace.ForEach(Console.WriteLine);
        Host.Trace.Clear();
    }

    static void Run(string[] words)
    {
        // The second word is an object name for hover, click and show, a key name for key and a
        // duration for wait. Only key reads a third word.
        string name = words.Length > 1 ? words[1] : null;
        // GameObject.Find sees only active objects, so the name of an inactive object yields null
        // and the command falls through to the "no active object" message.
        var target = name == null ? null : GameObject.Find(name);
        switch (words[0])
        {
            // target converts to false when null or destroyed. The mouse goes to the object's
            // world position, but the hit is whichever active box covers that x and y with the
            // lowest z. While ClickBlock is active, it therefore takes any hover or click within
            // 50 units of the origin.
            case "hover" or "click" when target:
                // Mouse keeps this point after the command, so later frames keep hovering there.
                Host.Mouse = target.transform.position;
                // MouseStep clears Press after one frame, so a click sends OnMouseDown once.
                Host.Press = words[0] == "click";
                Host.Frame();
                break;
            // Enum.TryParse is case-sensitive here and also accepts a number, so "1" means
            // DownArrow. The key is held for the given seconds, one frame by default, and only its
            // first frame counts as a key-down.
            case "key" when Enum.TryParse(name, out KeyCode key):
                Host.Keys.Add(key);
                // Run rounds the seconds to whole frames at 60 a second: 0.5 gives 30 frames,
                // while 0.005 gives 0, so such a key is never seen. An unreadable duration counts
                // as 0.
                Host.Run(words.Length > 2 ? Seconds(words[2]) : Host.DeltaTime);
                // The key is released before the next command, so later frames no longer report it
                // held.
                Host.Keys.Remove(key);
                break;
            // "wait abc" runs no frames, since Seconds gives 0 for it.
            case "wait" when name != null:
                Host.Run(Seconds(name));
                break;
            // With no name every active root is shown. With a name, only that active object and
            // its active children are shown.
            case "show" when name == null || target:
                Host.Show(target).ForEach(Console.WriteLine);
                break;
            // Reached when hover or click has no name, or when the named object is absent or
            // inactive.
            case "hover" or "click" or "show":
                Console.WriteLine("no active object named " + name);
                break;
            // Unknown commands, key with a name that does not parse, and wait without a duration
            // all end here.
            default:
                Console.WriteLine(Usage);
                break;
        }
    }

    /// <summary>
    /// The invariant culture makes a dot the decimal mark whatever the machine's locale. Unreadable
    /// text gives 0 seconds rather than an error.
    /// </summary>
    static float Seconds(string text) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var s) ? s : 0;

    /// <summary>Registers the assets, the shader and the builders of scene 0 (the site lock) and scene 1 (the game).</summary>
    public static void Build(string pageUrl, MaterialFactory materials)
    {
        // Application.absoluteURL returns this address.
        Host.Url = pageUrl;
        Host.Shaders.Add(MotionShader);
        // Objects made inside this callback are assets. They stay out of the scene list, survive
        // scene loads and get no messages; Settings is stored under that key for Resources.Load.
        Host.BuildAssets(() =>
        {
            var burst = new GameObject("Burst");
            burst.AddComponent<ParticleSystem>();
            var corner = new GameObject("Corner");
            // Set writes a serialized field by name and throws MissingFieldException when the type
            // has no such field, so a renamed field fails as soon as this runs.
            corner.AddComponent<CornerController>().Set("scaler", Make("Scaler", corner).transform).Set("burstPrefab", burst);
            Host.Assets["Settings"] = new GameObject("Settings").AddComponent<Settings>().Set("cornerPrefab", corner)
                .Set("clickSound", Clip("click")).Set("gainFocusSound", Clip("focus"))
                .Set("lostFocusSound", Clip("unfocus")).Set("textSound", Clip("text"));
        });
        // Scenes are stored as builders that run on each load, so loading a scene again rebuilds
        // it with fresh objects.
        Host.Scenes[0] = () =>
        {
            var failure = Make("Failure").AddComponent<TextMeshPro>();
            Make("Loader").AddComponent<Loader>().Set("allowedDomains", new[] { "localhost:8080" }).Set("failure", failure);
        };
        Host.Scenes[1] = () => BuildGame(materials);
    }

    static void BuildGame(MaterialFactory materials)
    {
        var chime = Clip("chime");
        var game = Make("Game");
        var introCam = Make("IntroCam", active: false);
        var introText = Make("IntroText", y: 2);
        introText.AddComponent<TextMeshPro>().text = "The frames wait\nClick them in turn";
        introText.AddComponent<TextShuffler>();
        // At z -5 its 100 by 100 box is nearer than every other box in this scene, which sit at z
        // 0, so while active it catches the mouse before any frame does.
        var clickBlock = Make("ClickBlock", z: -5);
        clickBlock.AddComponent<BoxCollider>().size = new Vector3(100, 100, 0.1f);

        // Stage 1: the intro frame leads to the first world frame, whose steps open one at a time.
        var door = Make("Door", x: 8).AddComponent<Animation>();
        var lamp = Make("Lamp", x: 8, y: 1, active: false);
        var world2 = Make("World2").AddComponent<Activater>().Set("soundToPlay", chime);
        var stepsObject = Make("Steps");
        // Step i sits at x = -4 + 4i under Steps, giving -4, 0 and 4. All three are at y -3 and
        // start inactive.
        var steps = new Activater[3];
        for (int i = 0; i < steps.Length; i++)
        {
            steps[i] = Frame(Make("Step" + (i + 1), stepsObject, -4 + 4 * i, -3, false));
        }
        // The same array goes to ActivaterSet and to World1's linkedActivaters, so both refer to
        // the same three Activaters.
        stepsObject.AddComponent<ActivaterSet>().Set("set", steps).Set("ordered", true).Set("complete", world2);
        var world1 = Frame(Make("World1", x: -4, y: 3, active: false)).Set("linkedActivaters", steps);
        var intro = Frame(Make("Intro", active: false)).Set("soundToPlay", chime).Set("animToPlay", door)
            .Set("objectsToActivate", new[] { lamp }).Set("activateDelay", 1f).Set("extraActivaterDelay", 1f)
            .Set("linkedActivaters", new[] { world1 });

        // Stage 2: the final puzzle button toggles a hint; the star tree's win node ends the game.
        var hint = Make("Hint", x: 8, y: 5, active: false);
        var hintActivater = Make("HintActivater").AddComponent<Activater>().Set("objectsToActivate", new[] { hint });
        var button = Make("FinalButton", x: 8, y: 3, active: false);
        button.AddComponent<Toggler>().Set("activater", hintActivater).Set("clickable", Clickable(button, true));
        var ending = Make("Ending").AddComponent<Activater>().Set("soundToPlay", Clip("fanfare"));
        var puzzle = Make("FinalPuzzle", active: false);
        // Root at (0, 6) is the parent node of Left (-3, 9) and Right (3, 9), and Right is the
        // parent of Win (3, 12). These parents link StarNodes only; every node's GameObject is a
        // direct child of the inactive FinalPuzzle.
        var root = Node("Root", puzzle, null, 0, 6);
        Node("Left", puzzle, root, -3, 9);
        var win = Node("Win", puzzle, Node("Right", puzzle, root, 3, 9), 3, 12);
        puzzle.AddComponent<StarPuzzle>().Set("winNode", win).Set("winActivater", ending);

        var spinner = Make("Spinner", x: -8);
        // r gets the RotateOverTime on the same object.
        spinner.AddComponent<DirectionRandomizer>().Set("r", spinner.AddComponent<RotateOverTime>());
        Make("Rock", x: -8, y: 3).AddComponent<RandomRotate>().Set("amt", new Vector3(0, 30, 0));
        var wheel = Make("Wheel", x: 8, y: -3);
        wheel.AddComponent<Rigidbody>();
        var blur = wheel.AddComponent<Renderer>();
        blur.material = materials.Get(MotionShader);
        var controller = wheel.AddComponent<ExampleWheelController>();
        // These are public fields, so they are assigned directly rather than through Set.
        controller.acceleration = 20;
        controller.motionVectorRenderer = blur;

        // Game gets the same World1 and World2 Activaters that stage 1 wired, and the intro's
        // GameObject rather than its Activater.
        game.AddComponent<Game>().Set("introCam", introCam).Set("worldActivators", new[] { world1, world2 })
            .Set("worldAnimation1", Timeline("Timeline1", 3)).Set("worldAnimation2", Timeline("Timeline2", 4))
            .Set("finalPuzzleButton", button).Set("finalPuzzle", puzzle).Set("clickBlock", clickBlock)
            .Set("introActivator", intro.gameObject).Set("introText", introText)
            .Set("finalPuzzleActivater", ending).Set("endingSequence", Timeline("EndingTimeline", 5));
    }

    /// <summary>
    /// worldPositionStays is false, so x, y and z are local to the parent. Active is set before any
    /// component is added, and no messages are sent while a scene or the assets are built. The
    /// components of an inactive scene object therefore wait for its activation before they get
    /// Awake.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0, bool active = true, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent ? parent.transform : null, false);
        go.transform.localPosition = new Vector3(x, y, z);
        go.SetActive(active);
        return go;
    }

    /// <summary>A 2 by 1 frame on a child named after its owner, with "Frame" added.</summary>
    static Clickable Clickable(GameObject owner, bool active)
    {
        var frame = Make(owner.name + "Frame", owner, active: active);
        // The box covers points within 1 of the owner's x and 0.5 of its y, times the world scale.
        // MouseStep does not test its depth.
        frame.AddComponent<BoxCollider>().size = new Vector3(2, 1, 0.1f);
        return frame.AddComponent<Clickable>().Set("innerRadius", 0.8f);
    }

    /// <summary>An Activater whose frame starts inactive: its OnEnable shows it.</summary>
    static Activater Frame(GameObject go) => go.AddComponent<Activater>().Set("clickable", Clickable(go, false));

    /// <summary>The StarNode goes first, so a child node hides itself before its Activater wakes.</summary>
    static StarNode Node(string name, GameObject puzzle, StarNode parent, float x, float y)
    {
        var go = Make(name, puzzle, x, y);
        var node = go.AddComponent<StarNode>();
        var sparks = Make(name + "Sparks", go).AddComponent<ParticleSystem>();
        // Frame(go) runs here, after the StarNode, and adds the node's Activater with its inactive
        // frame child. The sparks sit on a separate child.
        return node.Set("activater", Frame(go)).Set("parentNode", parent).Set("line", go.AddComponent<LineRenderer>()).Set("pfx", sparks);
    }

    /// <summary>
    /// The name is what the trace prints for each sound played.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    static PlayableDirector Timeline(string name, double seconds)
    {
        var timeline = Make(name).AddComponent<PlayableDirector>();
        // Only the length is set; the director's Play in this host logs its name.
        timeline.duration = seconds;
        return timeline;
    }
}
