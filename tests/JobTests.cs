/*
 * Drives the game end to end through Program's text commands, such as click, hover, hold, press,
 * release, look, slide and wait, and checks scene, UI, sound and physics state after each step.
 * Each test gets a fresh instance whose constructor clears saved settings, redirects the console
 * and boots the host. Sounds and music are checked only through the lines the stubs print, which
 * Printed captures one action at a time. Test parallelization is turned off because the host, the
 * console, saved settings and scene objects are shared static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job of the game, played through the host's commands and scenes, then the
/// rules that the jobs rest on.</summary>
public class JobTests
{
    /// <summary>
    /// The constructor points Console at this writer, so every printed sound and music line lands
    /// here.
    /// </summary>
    readonly StringWriter _console = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with cleared saved settings,
    /// an empty capture and a freshly booted host.
    /// </summary>
    public JobTests()
    {
        PlayerPrefs.DeleteAll();
        Console.SetOut(_console);
        Program.Boot();
    }

    static void Run(params string[] commands)
    {
        foreach (var command in commands)
            Program.Execute(command);
    }

    /// <summary>What the commands printed, such as the sounds they played.</summary>
    string Printed(params string[] commands) => Printed(() => Run(commands));

    string Printed(Action action)
    {
        // Clearing first makes the result hold only what this action printed.
        _console.GetStringBuilder().Clear();
        action();
        return _console.ToString();
    }

    /// <summary>
    /// A name counts as shown when a Transform with it is found; the tests use this to tell whether
    /// a panel or text is open.
    /// </summary>
    static bool Shown(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.name == name);
    static UIManager Manager => UnityEngine.Object.FindObjectOfType<UIManager>();
    static PlayerController Player => UnityEngine.Object.FindObjectOfType<PlayerController>();
    static GrappleGun Grapple => Player.GetComponent<GrappleGun>();
    /// <summary>
    /// Passes when the points lie within the tolerance of each other, 0.01 units unless given.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, was {actual}");

    /// <summary>Plays to the dialogue and closes it, which lets the pursuer out.</summary>
    static void PastDialogue() => Run("click BtnPlay", "hold W", "wait 200", "release W", "click BtnDialogueContinue");

    [Fact]
    public void MainMenuOpensSettingsPlaysAndExits()
    {
        // A checkpoint is saved first so that Play can be seen resetting it to 0 and spawning at
        // the start, (0, 1, 0).
        PlayerPrefs.SetInt("CheckpointReached", 1);
        Run("click BtnSettings");
        Assert.True(Shown("SettingsPanel"));
        Assert.False(Shown("MainMenuPanel"));
        Run("click BtnBack");
        Assert.True(Shown("MainMenuPanel"));
        Assert.False(Shown("SettingsPanel"));

        Run("click BtnPlay");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(0, PlayerPrefs.GetInt("CheckpointReached", -1));
        Near(new Vector3(0f, 1f, 0f), Player.transform.position);

        // A second boot gives a menu again, where the exit button only raises the host's quit
        // flag.
        Program.Boot();
        Run("click BtnExit");
        Assert.True(Engine.QuitCalled);
    }

    [Fact]
    public void SettingsApplyAtOnceAndComeBackInTheNextScene()
    {
        // Nothing is saved before a slider moves, so both reads fall back to -1.
        Assert.Equal(-1f, PlayerPrefs.GetFloat("MusicVolume", -1f));
        Assert.Equal(-1, PlayerPrefs.GetInt("QualityLevel", -1));

        Run("click BtnSettings", "slide MusicSlider 0.25", "slide SfxSlider 0.5", "slide QualitySlider 0");
        Assert.Equal("НИЗКОЕ", Manager.QualityText.text);
        // A slide to 0.6 lands on quality level 1 with the second label, and the slider in the
        // next scene reads back 1, not 0.6.
        Run("slide QualitySlider 0.6");
        Assert.Equal(0.25f, Manager.MusicSource.volume);
        Assert.Equal(0.5f, Manager.SfxSource.volume);
        Assert.Equal("СРЕДНЕЕ", Manager.QualityText.text);
        Assert.Equal(1, QualitySettings.GetQualityLevel());

        Run("click BtnBack", "click BtnPlay");
        Assert.Equal(0.25f, Manager.MusicSlider.value);
        Assert.Equal(0.25f, Manager.MusicSource.volume);
        Assert.Equal(0.5f, Player.Sfx.volume);
        Assert.Equal(1f, Manager.QualitySlider.value);
        Assert.Equal("СРЕДНЕЕ", Manager.QualityText.text);
    }

    [Fact]
    public void ButtonsPlayHoverAndClickSounds()
    {
        string hover = Printed("hover BtnPlay");
        // Hover plays at volume scale 0.4 and must not also play the click sound.
        Assert.Contains("sound UiHover at 0.4", hover);
        Assert.DoesNotContain("UiClick", hover);
        Assert.Contains("sound UiClick at 1", Printed("click BtnSettings"));
        Assert.Contains("sound UiBack at 1", Printed("click BtnBack"));
    }

    [Fact]
    public void MouseLooksAndKeysWalkSprintAndBob()
    {
        Run("click BtnPlay", "wait 5", "look 10 0", "look 0 -100");
        // A look of 10 turns the body 20 degrees about y; pitch goes to the camera pivot instead.
        Assert.Equal(20f, Player.transform.eulerAngles.y, 2);
        // Pitch stops at 85 degrees one way and at 275, that is -85 after Euler angles wrap into 0
        // to 360, the other way.
        Assert.Equal(85f, Player.CameraPivot.localRotation.eulerAngles.x, 2);
        Run("look -10 200");
        Assert.Equal(275f, Player.CameraPivot.localRotation.eulerAngles.x, 2);
        Run("look 0 -42.5");

        string steps = Printed("hold W", "wait 40");
        // Walking forward alone gives 5 units per second along z; the pivot leaving (0, 0.6, 0)
        // shows the head bob.
        Near(new Vector3(0f, 0f, 5f), Player.Body.velocity);
        Assert.Contains("sound Step", steps);
        Assert.True(Vector3.Distance(new Vector3(0f, 0.6f, 0f), Player.CameraPivot.localPosition) > 0.001f);
        Run("hold LeftShift", "wait 30");
        Near(new Vector3(0f, 0f, 9f), Player.Body.velocity);
        Run("hold D", "wait 30");
        // With D held as well the speed stays 9, so a diagonal is no faster than sprinting
        // straight.
        Assert.Equal(9f, Player.Body.velocity.magnitude, 2);

        // With МироваяГраницаY at -1000, the 400 waits of falling run their course; the narrow
        // range expects the fall speed to settle just past 40.
        Manager.МироваяГраницаY = -1000f;
        Run("release W", "wait 400");
        Assert.InRange(Player.Body.velocity.y, -40.2f, -40f);
    }

    [Fact]
    public void SpaceJumpsOnlyFromTheGroundAndLandingRaisesDust()
    {
        Run("click BtnPlay", "wait 5");
        Assert.Contains("sound Jump", Printed("press Space"));
        // Jump sets the upward speed to about 5; 15 waits later the player is airborne and Space
        // is refused.
        Assert.Equal(5f, Player.Body.velocity.y, 0);
        Run("wait 15");
        Assert.False(Player.IsGrounded);
        Assert.DoesNotContain("sound Jump", Printed("press Space"));

        // Landing within 60 more waits plays the landing sound and leaves 8 dust sprites between
        // -0.2 and 0.6 in height.
        Assert.Contains("sound Land", Printed("wait 60"));
        Assert.True(Player.IsGrounded);
        var dust = UnityEngine.Object.FindObjectsOfType<SpriteRenderer>();
        Assert.Equal(8, dust.Length);
        Assert.All(dust, p => Assert.InRange(p.transform.position.y, -0.2f, 0.6f));
    }

    [Fact]
    public void RightButtonDashesOncePerAirTime()
    {
        Run("click BtnPlay", "wait 5");
        // On the ground the right button does nothing; a dash needs the player in the air.
        Assert.DoesNotContain("sound Dash", Printed("press Mouse1"));

        Run("press Space", "wait 15");
        Assert.Contains("sound Dash", Printed("press Mouse1"));
        // During the dash gravity is off and the field of view widens past 62; 20 waits later
        // gravity is back and a second dash in the same jump is refused.
        Assert.False(Player.Body.useGravity);
        Assert.True(Player.CameraPivot.GetComponent<Camera>().fieldOfView > 62f);
        Run("wait 20");
        Assert.True(Player.Body.useGravity);
        Assert.DoesNotContain("sound Dash", Printed("press Mouse1"));

        Run("wait 90");
        // After landing the field of view is back at 60 and the next jump brings a new dash.
        Assert.Equal(60f, Player.CameraPivot.GetComponent<Camera>().fieldOfView, 0);
        Run("press Space", "wait 15");
        Assert.Contains("sound Dash", Printed("press Mouse1"));
    }

    [Fact]
    public void GrappleHooksTheBeamHoldsTheRopeAndLetsGo()
    {
        // This tilt aims at a beam about 9.2 units ahead along z, so holding the left button fires
        // and hooks in the same step.
        Run("click BtnPlay", "wait 5", "look 0 16.3");
        string hook = Printed("hold Mouse0");
        Assert.Contains("sound GrappleFire", hook);
        Assert.Contains("sound GrappleHit", hook);
        Assert.True(Grapple.IsAttached);
        Assert.True(Grapple.RopeLine.enabled);
        var anchor = Grapple.RopeLine.GetPosition(1);
        Assert.InRange(anchor.z, 9.1f, 9.3f);
        float rope = Vector3.Distance(Player.transform.position, anchor);

        // While backing away for 120 waits the rope keeps the player within 0.05 of its first
        // length, above 1.5 in height, with walking control taken away.
        Run("hold S", "wait 120");
        Assert.True(Vector3.Distance(Player.transform.position, anchor) <= rope + 0.05f);
        Assert.True(Player.transform.position.y > 1.5f);
        Assert.False(Player.HorizontalControlEnabled);

        Assert.Contains("sound GrappleRelease", Printed("release S", "release Mouse0"));
        Assert.False(Grapple.IsAttached);
        Assert.True(Player.HorizontalControlEnabled);
        // A shot right after letting go is refused; 60 waits later the gun fires again.
        Assert.DoesNotContain("GrappleFire", Printed("press Mouse0"));

        // Looking far up leaves nothing in reach, so the shot plays its fire sound without a hit
        // and stays unattached.
        Run("wait 60", "look 0 100");
        string miss = Printed("press Mouse0");
        Assert.Contains("sound GrappleFire", miss);
        Assert.DoesNotContain("GrappleHit", miss);
        Assert.False(Grapple.IsAttached);
    }

    [Fact]
    public void ParticlesRiseFadeShrinkFaceTheCameraAndReturnToThePool()
    {
        Run("click BtnPlay", "wait 60", "look 30 0");
        SimpleParticles.Instance.Burst(new Vector3(0f, 2f, 5f), new Color(1f, 1f, 1f, 1f), 40, 3f, 1f, 0.4f);
        var particles = UnityEngine.Object.FindObjectsOfType<SpriteRenderer>();
        // 40 particles are asked for but exactly 32 sprites appear.
        Assert.Equal(32, particles.Length);

        Run("wait 10");
        var first = particles.Select(p => p.transform.position.y).ToArray();
        Run("wait 10");
        var second = particles.Select(p => p.transform.position.y).ToArray();
        for (int i = 0; i < particles.Length; i++)
        {
            Assert.True(first[i] > 2f);
            // A smaller second rise means the particles slow as they climb; alpha fades below 1,
            // scale drops below the 0.4 passed to Burst, and each sprite looks the way the camera
            // looks.
            Assert.True(second[i] - first[i] < first[i] - 2f);
            Assert.InRange(particles[i].color.a, 0.1f, 0.9f);
            Assert.InRange(particles[i].transform.localScale.x, 0.2f, 0.39f);
            Near(Player.CameraPivot.forward, particles[i].transform.forward);
        }

        Run("wait 60");
        // After 60 more waits no particle sprite is left in the scene.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<SpriteRenderer>());
    }

    [Fact]
    public void HintZonesShowAndClearTheHintOnceAndOnlyForThePlayer()
    {
        Run("click BtnPlay", "wait 5");
        // A plain body dropped near the start checks that a collider not the player's leaves the
        // hint empty.
        var crate = new GameObject("Crate");
        crate.AddComponent<Rigidbody>();
        crate.AddComponent<BoxCollider>();
        crate.transform.position = new Vector3(5f, 2f, 3f);
        Run("wait 30");
        Assert.Equal("", Manager.HintText.text);

        Run("hold W", "wait 45");
        Assert.True(Shown("HintText"));
        // The hint appears on the walk forward, is gone 60 waits later, and walking back to z
        // below 2.5 doesn't bring it back.
        Assert.StartsWith("Беги вперёд", Manager.HintText.text);
        Run("wait 60");
        Assert.False(Shown("HintText"));
        Run("release W", "hold S", "wait 100");
        Assert.True(Player.transform.position.z < 2.5f);
        Assert.False(Shown("HintText"));
    }

    [Fact]
    public void DialogueFreezesTheGameAndContinueLetsThePursuerOut()
    {
        string opened = Printed("click BtnPlay", "hold W", "wait 200");
        Assert.Contains("sound DialogueBip", opened);
        Assert.True(Shown("DialoguePanel"));
        // The dialogue stops time and frees the cursor, and Escape must not open the pause menu
        // over it.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Run("press Escape");
        Assert.False(Shown("PausePanel"));

        // Continue restarts time, locks the cursor, lets the pursuer out, shows the running text
        // and saves checkpoint 1.
        string closed = Printed("release W", "click BtnDialogueContinue");
        Assert.Contains("sound RunTextWhoosh", closed);
        Assert.False(Shown("DialoguePanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(Manager.ChaseTarget.gameObject.activeSelf);
        Assert.True(Shown("RunText"));
        Assert.Equal(1, PlayerPrefs.GetInt("CheckpointReached", 0));

        // The running text still shows after 100 waits in the pause menu and is gone 25 later, so
        // its timer runs on while paused.
        Run("press Escape", "wait 100");
        Assert.True(Shown("RunText"));
        Run("wait 25");
        Assert.False(Shown("RunText"));
    }

    [Fact]
    public void PursuerRunsAtTheCameraAndCatchesThePlayer()
    {
        PastDialogue();
        var pursuer = Manager.ChaseTarget;
        var start = pursuer.transform.position;
        Run("wait 60");
        // The pursuer covers 6 units in 60 waits, and its forward points straight away from the
        // camera pivot, a dot below -0.99.
        Assert.Equal(6f, Vector3.Distance(start, pursuer.transform.position), 0);
        var toCamera = (Player.CameraPivot.position - pursuer.transform.position).normalized;
        Assert.True(Vector3.Dot(pursuer.transform.forward, toCamera) < -0.99f);
        Assert.False(pursuer.IsCaught);

        Run("wait 300");
        Assert.True(pursuer.IsCaught);
        // It catches the player from 1.3 to 1.5 units away, which opens the defeat panel.
        Assert.InRange(pursuer.DistanceToTarget, 1.3f, 1.5f);
        Assert.True(Shown("DefeatPanel"));
    }

    [Fact]
    public void DefeatStopsTheGameAndRestartsAtTheCheckpoint()
    {
        PastDialogue();
        string caught = Printed("wait 400");
        Assert.Contains("music ChaseMusic stops", caught);
        Assert.Contains("sound DefeatStinger", caught);
        Assert.Equal(0f, Time.timeScale);

        Run("click BtnDefeatRestart");
        // Restart puts the player at the checkpoint (0, 1, 18), with the dialogue zone gone, the
        // hint hidden and the pursuer already out.
        Near(new Vector3(0f, 1f, 18f), Player.transform.position);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<TriggerZone>(), z => z.Type == TriggerZone.ZoneType.Dialogue);
        Assert.False(Shown("HintText"));
        Assert.True(Manager.ChaseTarget.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);

        Run("wait 400", "click BtnDefeatMenu");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Going to the menu after a defeat clears the saved checkpoint.
        Assert.Equal(0, PlayerPrefs.GetInt("CheckpointReached", -1));

        Run("click BtnPlay", "hold D", "wait 500");
        Assert.True(Shown("DefeatPanel"));
        // Holding D for 500 waits drops the player below -50, and that fall also brings up the
        // defeat panel.
        Assert.True(Player.transform.position.y < -50f);
    }

    [Fact]
    public void DoorShowsTheRunTimeWithoutPausesAndClearsTheCheckpoint()
    {
        PastDialogue();
        // The 120 waits spent paused must not count, so the reported 4.5 to 6.5 seconds cover only
        // the running.
        Run("press Escape", "wait 120", "press Escape");
        string won = Printed("hold W", "hold LeftShift", "wait 200");
        Assert.Contains("sound VictoryStinger", won);
        Assert.True(Shown("VictoryPanel"));
        var time = Regex.Match(Manager.VictoryTime.text, @"^Время: 00:(\d\d\.\d\d)$");
        Assert.True(time.Success, Manager.VictoryTime.text);
        Assert.InRange(double.Parse(time.Groups[1].Value), 4.5, 6.5);
        // Winning clears the checkpoint, stops time and keeps Escape from pausing.
        Assert.Equal(0, PlayerPrefs.GetInt("CheckpointReached", -1));
        Assert.Equal(0f, Time.timeScale);
        Run("press Escape");
        Assert.False(Shown("PausePanel"));

        Run("release W", "release LeftShift", "click BtnVictoryRestart");
        Near(new Vector3(0f, 1f, 0f), Player.transform.position);
        Assert.False(Manager.ChaseTarget.gameObject.activeSelf);
    }

    [Fact]
    public void DefeatAndVictoryExcludeEachOther()
    {
        Run("click BtnPlay", "wait 5");
        // Once one ending is shown, the other must neither play its sting nor show its panel,
        // checked in both orders.
        Manager.ShowVictory();
        Assert.DoesNotContain("DefeatStinger", Printed(() => Manager.ShowDefeat()));
        Assert.False(Shown("DefeatPanel"));

        Run("click BtnVictoryRestart");
        Manager.ShowDefeat();
        Assert.DoesNotContain("VictoryStinger", Printed(() => Manager.ShowVictory()));
        Assert.False(Shown("VictoryPanel"));
    }

    [Fact]
    public void EscapeStepsThroughPauseAndSettings()
    {
        Run("click BtnPlay", "wait 5", "press Escape");
        Assert.True(Shown("PausePanel"));
        // Escape pauses, stops time and frees the cursor; pressed again it undoes all three.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Run("press Escape");
        Assert.False(Shown("PausePanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Run("click BtnPauseIcon", "click BtnSettingsPause");
        Assert.True(Shown("SettingsPanel"));
        Assert.False(Shown("PausePanel"));
        // From settings opened in the pause menu, Escape returns to the pause menu and time stays
        // stopped.
        Run("press Escape");
        Assert.False(Shown("SettingsPanel"));
        Assert.True(Shown("PausePanel"));
        Assert.Equal(0f, Time.timeScale);

        Run("click BtnExitToMenu");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Leaving for the menu sets the time scale back to 1.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void SwitchesForOtherScriptsAndTheInspector()
    {
        Run("click BtnPlay", "wait 5");
        Player.MovementEnabled = false;
        // ДвижениеВключено has to follow MovementEnabled; with movement off, W and Space leave the
        // player at (0, 1, 0) without a jump.
        Assert.False(Player.ДвижениеВключено);
        Assert.DoesNotContain("sound Jump", Printed("hold W", "wait 30", "press Space"));
        Near(new Vector3(0f, 1f, 0f), Player.transform.position);
        Player.MovementEnabled = true;

        Run("release W", "press Space", "wait 15", "press Mouse1");
        // A refill during a dash can't start another at once; once the dash ends 20 waits later,
        // the refilled dash fires, where a jump normally allows one.
        Player.RefillDash();
        Assert.DoesNotContain("sound Dash", Printed("press Mouse1"));
        Run("wait 20");
        Assert.Contains("sound Dash", Printed("press Mouse1"));

        var build = Engine.Scenes["Game"];
        // Wraps the game scene's builder so later loads turn on НачатьСПаники; the next Play then
        // plays the whoosh and shows the running text.
        Engine.Scenes["Game"] = () =>
        {
            build();
            UnityEngine.Object.FindObjectOfType<UIManager>().НачатьСПаники = true;
        };
        Assert.Contains("sound RunTextWhoosh", Printed("press Escape", "click BtnExitToMenu", "click BtnPlay"));
        Assert.True(Shown("RunText"));
    }
}
