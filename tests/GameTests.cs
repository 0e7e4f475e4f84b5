/*
 * Tests that play the game through Host, which stands in for the engine. Every test resets Host,
 * builds the program with a URL and this instance's MaterialFactory, loads scene 0, and then moves
 * time forward with Host.Frame and Host.Run. Input comes from Host.Mouse, Host.Press and
 * Host.Keys. Assertions check objects looked up by name and lines written to Host.Trace. Start,
 * ToStage1 and ToStage2 each build on the one before, so one change to a timing constant can break
 * many tests. Parallel runs are turned off because Host is static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

// The host's state is shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game as the example wires it, on the stand-in host.</summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own factory, and
    /// Dispose destroys it.
    /// </summary>
    readonly MaterialFactory materials = new MaterialFactory();

    /// <summary>
    /// The reset runs before each test, so trace lines and objects from an earlier test cannot leak
    /// into the next one.
    /// </summary>
    public GameTests() => Host.Reset();

    public void Dispose()
    {
        materials.Dispose();
        Host.Reset();
    }

    void Start(string url = "http://localhost:8080/")
    {
        // The URL is the address the site lock checks; the default localhost:8080 is on the
        // allowed list.
        Program.Build(url, materials);
        SceneManager.LoadScene(0);
        // These two frames let scene 0 run its loader. The site-lock test sees "scene 1 loaded"
        // once Start returns.
        Host.Frame();
        Host.Frame();
    }

    /// <summary>Through the intro and the first world frame, until its timeline lets clicks through.</summary>
    void ToStage1()
    {
        Start();
        // The intro needs 11 seconds: at 10.95 s Intro is still inactive, and at 11.05 s
        // IntroFrame is shown.
        Host.Run(11);
        Click("IntroFrame");
        // World1Frame appears about 2.05 s after the intro click (0.95 + 0.1 + 1 in the Activater
        // test), so 2.1 s is just past it.
        Host.Run(2.1f);
        Click("World1Frame");
        // The click block lifts between 3.05 s and 3.15 s after World1Frame is clicked, so 3.2 s
        // is the first safe point.
        Host.Run(3.2f);
    }

    /// <summary>Then through the steps, until the final puzzle is shown.</summary>
    void ToStage2()
    {
        ToStage1();
        Click("Step1Frame");
        Click("Step2Frame");
        Click("Step3Frame");
        // FinalPuzzle appears between 4.05 s and 4.15 s after the third step.
        Host.Run(4.2f);
        // Clearing the trace means counts in later tests only see events from the final puzzle
        // onward.
        Host.Trace.Clear();
    }

    static void Hover(string name)
    {
        // The pointer moves to the object's world position, and the next frame picks up the hover.
        Host.Mouse = GameObject.Find(name).transform.position;
        Host.Frame();
    }

    static void Click(string name)
    {
        // Press is set before Hover, so the press and the hover land in the same frame.
        Host.Press = true;
        Hover(name);
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so a missing or hidden object converts to
    /// false.
    /// </summary>
    static bool Active(string name) => GameObject.Find(name);
    static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();
    static int Count(string line) => Host.Trace.Count(l => l == line);
    /// <summary>
    /// The tolerance is 1e-3 in local units, which absorbs float error left by the eased movements.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3, $"{expected} != {actual}");

    [Fact]
    public void SiteLockLoadsTheGameOnlyOnAListedHost()
    {
        // A path after the allowed host and port still passes the lock.
        Start("http://localhost:8080/index.html");
        Assert.Contains("scene 1 loaded", Host.Trace);

        Host.Reset();
        Start("https://elsewhere.test/");
        Assert.DoesNotContain("scene 1 loaded", Host.Trace);
        // On refusal, the Failure text shows the label, a newline, and then the full URL.
        Assert.Equal("Unauthorized host: \nhttps://elsewhere.test/", Get<TextMeshPro>("Failure").text);
    }

    [Fact]
    public void SiteLockNeedsThePortListedAndRefusesEveryAddressWithAnEmptyList()
    {
        // The host matches but the port is missing, so the lock refuses it; the port is part of
        // what must match.
        Start("http://localhost/");
        Assert.True(Active("Failure"));

        Host.Reset();
        Program.Build("", materials);
        // Scene 0 is replaced by a loader whose allowed-domain list is empty. Its fields are set
        // by name through Set.
        Host.Scenes[0] = () =>
        {
            var failure = new GameObject("Failure").AddComponent<TextMeshPro>();
            new GameObject("Loader").AddComponent<Loader>().Set("allowedDomains", new string[0]).Set("failure", failure);
        };
        SceneManager.LoadScene(0);
        Host.Run(0.1f);
        Assert.DoesNotContain("scene 1 loaded", Host.Trace);
        Assert.True(Active("Failure"));
    }

    [Fact]
    public void FrameFocusesClicksAndHides()
    {
        Start();
        Host.Run(11);
        var corner = GameObject.Find("IntroFrame").transform.GetChild(0);
        // At rest the corner sits at (-0.8, 0.4). Half a second of hovering pushes it out to (-1,
        // 0.5), and the focus sound plays only once.
        Near(new Vector3(-0.8f, 0.4f, 0), corner.localPosition);

        Hover("IntroFrame");
        Host.Run(0.5f);
        Near(new Vector3(-1, 0.5f, 0), corner.localPosition);
        Assert.Equal(1, Count("sound focus (volume 1.00, pitch 1.00)"));

        bool clicked = false;
        GameObject.Find("IntroFrame").GetComponent<Clickable>().OnClicked += () => clicked = true;
        Click("IntroFrame");
        Assert.True(clicked);
        Assert.Equal(1, Count("sound click (volume 1.00, pitch 1.00)"));
        // Clicking the frame a second time plays no click sound, so a frame reacts to only one
        // click.
        Click("IntroFrame");
        Assert.Equal(1, Count("sound click (volume 1.00, pitch 1.00)"));
        // The frame is still active after ten frames and gone on the eleventh.
        Host.Run(10 * Host.DeltaTime);
        Assert.True(Active("IntroFrame"));
        Host.Frame();
        Assert.False(Active("IntroFrame"));
    }

    [Fact]
    public void FrameShownAgainStaysAndCanBeClickedAgain()
    {
        Start();
        Host.Run(11);
        Click("IntroFrame");
        // Deactivating the effect it triggered brings the frame back. Its last corner sits at
        // (0.8, -0.4), the mirror of corner 0 at rest, and the frame accepts another click: the
        // chime count reaches two.
        Get<Activater>("Intro").Deactivate();
        Host.Run(0.5f);
        Assert.True(Active("IntroFrame"));
        Near(new Vector3(0.8f, -0.4f, 0), GameObject.Find("IntroFrame").transform.GetChild(3).localPosition);
        Click("IntroFrame");
        Assert.Equal(2, Count("sound chime (volume 1.00, pitch 1.00)"));

        Host.Run(0.3f);
        Assert.False(Active("IntroFrame"));
        Get<Activater>("Intro").Deactivate();
        Assert.True(Active("IntroFrame"));
    }

    [Fact]
    public void CornerPopsInAndBurstsOnlyWhenSwitchedOffLate()
    {
        Start();
        Host.Run(11);
        var scaler = GameObject.Find("IntroFrame").transform.GetChild(0).GetChild(0);
        // The corner scaler starts below 0.2 and reaches full size within 0.2 s.
        Assert.True(scaler.localScale.x < 0.2f);
        Host.Run(0.2f);
        Near(Vector3.one, scaler.localScale);

        GameObject.Find("IntroFrame").SetActive(false);
        // Four Burst clones appear when the frame is switched off after the pop-in has finished.
        // Switching it off five frames after it appears gives none.
        Assert.Equal(4, Count("+ Burst(Clone)"));

        Host.Reset();
        Start();
        Host.Run(11 + 5 * Host.DeltaTime);
        GameObject.Find("IntroFrame").SetActive(false);
        Assert.Equal(0, Count("+ Burst(Clone)"));
    }

    [Fact]
    public void ActivaterRunsEffectsAfterDelaysOnceAndDeactivateUndoesThem()
    {
        Start();
        Host.Run(11);
        var intro = Get<Activater>("Intro");
        intro.OnImmediateActivated += () => Host.Trace.Add("immediate");
        intro.OnActivated += () => Host.Trace.Add("activated");
        intro.OnDeactivated += () => Host.Trace.Add("deactivated");
        Host.Trace.Clear();
        Click("IntroFrame");
        // Skip(2) passes over the first two lines of the click frame. The immediate event then
        // comes before the chime and the door animation.
        Assert.Equal(new[] { "immediate", "sound chime (volume 1.00, pitch 1.00)", "animation Door" }, Host.Trace.Skip(2));
        // Lamp appears between 0.95 s and 1.05 s, and World1 appears about a second after that,
        // with "activated" as the last event.
        Host.Run(0.95f);
        Assert.False(Active("Lamp"));
        Host.Run(0.1f);
        Assert.True(Active("Lamp"));
        Assert.False(Active("World1"));
        Host.Run(1);
        Assert.True(Active("World1Frame"));
        Assert.Equal("activated", Host.Trace.Last());

        intro.ManuallyActivate();
        // Calling ManuallyActivate on an Activater that is already active does not fire the
        // immediate event again.
        Assert.Equal(1, Count("immediate"));

        intro.Deactivate();
        Assert.False(Active("Lamp"));
        Assert.False(Active("World1"));
        Assert.Equal("deactivated", Host.Trace.Last());
    }

    [Fact]
    public void OrderedStepsUnlockOneAtATimeThenCompleteTheSet()
    {
        ToStage1();
        Assert.True(Active("Step1Frame"));
        // Only Step1Frame is shown at first. Each click reveals the next step, and World2
        // activates only after the third.
        Assert.False(Active("Step2Frame") || Active("Step3Frame"));
        Click("Step1Frame");
        Assert.True(Active("Step2Frame"));
        Assert.False(Active("Step3Frame"));
        Click("Step2Frame");
        Assert.False(Get<Activater>("World2").IsActivated);
        Click("Step3Frame");
        Assert.True(Get<Activater>("World2").IsActivated);
        Assert.Contains("timeline Timeline2", Host.Trace);
    }

    [Fact]
    public void TogglerSwitchesTheHint()
    {
        ToStage2();
        Click("FinalButtonFrame");
        Assert.True(Active("Hint"));
        Click("FinalButtonFrame");
        Assert.False(Active("Hint"));
    }

    [Fact]
    public void StarNodesRevealTheirBranchAndTheWinNodeEndsThePuzzleOnce()
    {
        ToStage2();
        // Left and Right stay hidden until Root is clicked. Choosing Right hides Left and reveals
        // Win, and deactivating Right undoes both.
        Assert.False(Active("Left") || Active("Right"));
        Click("RootFrame");
        Assert.True(Active("LeftFrame") && Active("RightFrame"));
        Click("RightFrame");
        Assert.False(Active("Left"));
        Assert.True(Active("WinFrame"));

        Get<Activater>("Right").Deactivate();
        Assert.True(Active("Left"));
        Assert.False(Active("Win"));

        Get<Activater>("Right").ManuallyActivate();
        Click("WinFrame");
        // The ending timeline plays once. Within 0.3 s no Clickable is left under FinalPuzzle, and
        // reactivating Win does not play the fanfare again.
        Assert.Equal(1, Count("timeline EndingTimeline"));
        Host.Run(0.3f);
        Assert.Empty(GameObject.Find("FinalPuzzle").GetComponentsInChildren<Clickable>());

        Get<Activater>("Win").Deactivate();
        Get<Activater>("Win").ManuallyActivate();
        Assert.Equal(1, Count("sound fanfare (volume 1.00, pitch 1.00)"));
    }

    [Fact]
    public void GameRunsTheIntroTheBlockedStagesTheEndingAndQuits()
    {
        Start();
        Host.Run(10.95f);
        Assert.False(Active("Intro"));
        // During the intro, IntroCam and ClickBlock are active. They switch over to IntroFrame
        // just after 11 s.
        Assert.True(Active("IntroCam") && Active("ClickBlock"));
        Host.Run(0.1f);
        Assert.True(Active("IntroFrame"));
        Assert.False(Active("IntroText") || Active("ClickBlock"));

        Click("IntroFrame");
        Host.Run(2.1f);
        Click("World1Frame");
        Assert.True(Active("ClickBlock"));
        Host.Run(3.05f);
        Click("Step1Frame");
        // While ClickBlock is up, clicks are swallowed and Step1 stays inactive. The block lifts
        // about 3.1 s after World1Frame is clicked.
        Assert.False(Get<Activater>("Step1").IsActivated);
        Host.Run(0.1f);
        Assert.False(Active("ClickBlock"));

        Click("Step1Frame");
        Click("Step2Frame");
        Click("Step3Frame");
        Host.Run(4.05f);
        Assert.False(Active("FinalPuzzle"));
        Host.Run(0.1f);
        Assert.True(Active("FinalPuzzle") && Active("FinalButton"));

        Get<Activater>("Ending").ManuallyActivate();
        Assert.True(Active("ClickBlock"));
        Assert.Contains("timeline EndingTimeline", Host.Trace);

        // Escape is checked every frame and sets Host.Quit.
        Host.Keys.Add(KeyCode.Escape);
        Host.Frame();
        Assert.True(Host.Quit);
    }

    [Fact]
    public void TextShufflerScramblesOnlyIntoMarksAndRestoresTheText()
    {
        Start();
        var text = Get<TextMeshPro>("IntroText");
        string original = text.text;
        var seen = new HashSet<string>();
        // Over 300 frames the shuffled text shows both the original string and at least one other
        // string.
        for (int i = 0; i < 300; i++)
        {
            Host.Frame();
            seen.Add(text.text);
        }
        Assert.Contains(original, seen);
        Assert.True(seen.Count > 1);
        foreach (var shown in seen)
        {
            Assert.Equal(original.Length, shown.Length);
            // Each shown string keeps the original length. A character may differ only where the
            // original is not a newline, and then only as '-', ' ' or '|'.
            Assert.All(shown.Select((c, i) => (c, i)), p => Assert.True(p.c == original[p.i] || original[p.i] != '\n' && "- |".Contains(p.c), shown));
        }
        Assert.Contains(Host.Trace, l => l.StartsWith("sound text"));
    }

    [Fact]
    public void DecorTurnsAboutOneAxisAtTwentyDegreesASecondAndRockIsOffsetWithinItsAmount()
    {
        Start();
        bool turned = false, offset = false;
        for (int i = 0; i < 20; i++)
        {
            // Scene 1 is reloaded 20 times because the decor chooses its turn axis and rock offset
            // at random. Each check needs only one hit across the loads.
            SceneManager.LoadScene(1);
            Host.Run(4 * Host.DeltaTime);
            var angles = GameObject.Find("Spinner").transform.localEulerAngles;
            var turns = new[] { angles.x, angles.y, angles.z }.Select(a => a > 180 ? a - 360 : a).Where(a => Math.Abs(a) > 1e-3f).ToArray();
            // With four frames at 1/60 s, a 20°/s turn covers 20 × 4 / 60 ≈ 1.33° on exactly one
            // axis, or on none.
            Assert.True(turns.Length == 0 || turns.Length == 1 && Math.Abs(Math.Abs(turns[0]) - 20f * 4 / 60) < 1e-2, angles.ToString());
            turned |= turns.Length == 1;

            var rock = GameObject.Find("Rock").transform.localEulerAngles;
            float y = rock.y > 180 ? rock.y - 360 : rock.y;
            // Rock is offset only about y, by at most 30° either way, with x and z left at zero.
            Assert.True(Math.Abs(y) <= 30 && rock.x < 1e-3 && rock.z < 1e-3, rock.ToString());
            offset |= Math.Abs(y) > 1e-3;
        }
        Assert.True(turned && offset);
    }

    [Fact]
    public void WheelSpinsWithTheArrowKeysAndWritesTheClampedMotion()
    {
        Start();
        Host.Keys.Add(KeyCode.UpArrow);
        Host.Run(1);
        // One second with the up arrow held gives an x angular velocity of -20 and a _MotionAmount
        // of 0.20. After three seconds, _MotionAmount holds at 0.25.
        Assert.Equal(-20, Get<Rigidbody>("Wheel").angularVelocity.x, 1);
        Assert.Contains("_MotionAmount=0.20", Host.Show(GameObject.Find("Wheel"))[0]);
        Host.Run(2);
        Assert.Contains("_MotionAmount=0.25", Host.Show(GameObject.Find("Wheel"))[0]);

        Host.Keys.Clear();
        Host.Keys.Add(KeyCode.DownArrow);
        Host.Run(1);
        // Holding the down arrow for the next second takes x to -40.
        Assert.Equal(-40, Get<Rigidbody>("Wheel").angularVelocity.x, 1);
    }

    [Fact]
    public void MaterialFactoryMakesOneNamedMaterialPerShaderAndDestroysThem()
    {
        // A shader must be registered with Host.Shaders before Get can find it; an unknown name
        // throws ArgumentException.
        Host.Shaders.Add("Hidden/Post FX/Bloom");
        var bloom = materials.Get("Hidden/Post FX/Bloom");
        Assert.Same(bloom, materials.Get("Hidden/Post FX/Bloom"));
        // The material name is "PostFX - " followed by the last segment of the shader path.
        Assert.Equal("PostFX - Bloom", bloom.name);
        Assert.Throws<ArgumentException>(() => materials.Get("Hidden/Missing"));
        materials.Dispose();
        // After Dispose, the destroyed material compares false through Unity's null check.
        Assert.False(bloom);
    }

    [Fact]
    public void AudioManagerPlaysTheClipAtTheVolumeAndPitch()
    {
        // An empty scene is enough for AudioManager.Instance to exist after one frame.
        Host.Scenes[0] = () => { };
        SceneManager.LoadScene(0);
        Host.Frame();
        AudioManager.Instance.PlaySound2D(new AudioClip { name = "bell" }, 0.5f, 1.2f);
        // The trace prints volume and pitch to two decimals.
        Assert.Equal("sound bell (volume 0.50, pitch 1.20)", Host.Trace.Last());
    }
}
