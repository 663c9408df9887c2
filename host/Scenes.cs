// Builds the scenes "MainMenu" and "Game" in code, as Unity's scene files would: every object and
// component, and every field that the scripts read. Sounds are named clips; there is no art.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>The layer of the level's geometry, which the grapple hooks.</summary>
    const int LevelLayer = 8;

    /// <summary>
    /// The keys are the names passed to SceneManager.LoadScene, so they must match those calls
    /// exactly.
    /// </summary>
    public static void Register()
    {
        Engine.Scenes["MainMenu"] = MainMenu;
        Engine.Scenes["Game"] = Game;
    }

    static void MainMenu()
    {
        // Both scenes share the interface builder and the settings panel; only the music clip
        // differs.
        var ui = Interface("MenuMusic", out var canvas);
        var menu = Make("MainMenuPanel", canvas);
        ui.MainMenuPanel = menu.gameObject;
        ui.BtnPlay = Add<Button>("BtnPlay", menu);
        ui.BtnSettings = Add<Button>("BtnSettings", menu);
        ui.BtnExit = Add<Button>("BtnExit", menu);
        Settings(ui, canvas);
    }

    static void Game()
    {
        // The floor's top is at y 0 and it spans x -10 to 10 and z -5 to 40, so the player start
        // at y 1 and every zone up to the door at z 38 lie over it.
        Solid("Floor", new Vector3(0f, -0.5f, 17.5f), new Vector3(20f, 1f, 45f));
        // The beam spans y 7.5 to 8.5 around z 10 across the full width, a layer-8 surface
        // overhead for the grapple.
        Solid("Beam", new Vector3(0f, 8f, 10f), new Vector3(20f, 1f, 1f));

        var player = Make("Player", null, new Vector3(0f, 1f, 0f));
        player.gameObject.AddComponent<Rigidbody>();
        player.gameObject.AddComponent<CapsuleCollider>();
        // One AudioSource on the player is shared by the controller and the grapple.
        var sfx = player.gameObject.AddComponent<AudioSource>();
        var camera = Make("Camera", player, new Vector3(0f, 0.6f, 0f));
        camera.gameObject.AddComponent<Camera>();
        // Fields are set after AddComponent; this works because Awake does not run while a scene
        // is being built, only after the builder returns, so every script sees its fields filled.
        var controller = player.gameObject.AddComponent<PlayerController>();
        controller.Camera = camera;
        controller.Sfx = sfx;
        controller.DashClip = Clip("Dash");
        controller.FootstepClips = new[] { Clip("Step1"), Clip("Step2"), Clip("Step3") };
        controller.JumpClip = Clip("Jump");
        controller.LandClip = Clip("Land");
        var grapple = player.gameObject.AddComponent<GrappleGun>();
        grapple.Camera = camera;
        // The rope is a LineRenderer on a child object named Rope, not on the player itself.
        grapple.RopeLine = Add<LineRenderer>("Rope", player);
        grapple.GrappleMask = 1 << LevelLayer;
        grapple.Sfx = sfx;
        grapple.FireClip = Clip("GrappleFire");
        grapple.HitClip = Clip("GrappleHit");
        grapple.ReleaseClip = Clip("GrappleRelease");

        new GameObject("SimpleParticles").AddComponent<SimpleParticles>();

        var ui = Interface("ChaseMusic", out var canvas);
        // Zones stand at z 3, 8, 14 and 38, each one deep, so the first covers z 2.5 to 3.5; the
        // HintClearZone carries an empty hint.
        Zone(ui, "HintZone", 3f, TriggerZone.ZoneType.Hint, "Беги вперёд. ЛКМ — крюк, ПКМ в воздухе — рывок.");
        Zone(ui, "HintClearZone", 8f, TriggerZone.ZoneType.Hint, "");
        Zone(ui, "DialogueZone", 14f, TriggerZone.ZoneType.Dialogue, "");
        Zone(ui, "DoorZone", 38f, TriggerZone.ZoneType.Door, "");
        // SpawnPoint matches the player start; CheckpointPoint lies at z 18, past the dialogue
        // zone at 14.
        ui.SpawnPoint = Make("SpawnPoint", null, new Vector3(0f, 1f, 0f));
        ui.CheckpointPoint = Make("CheckpointPoint", null, new Vector3(0f, 1f, 18f));

        // The pursuer starts 4 behind the player. Its object is made inactive, so loading skips
        // its Awake, which first runs when SetActive(true) is called on it.
        var pursuer = Make("Pursuer", null, new Vector3(0f, 1f, -4f));
        ui.ChaseTarget = pursuer.gameObject.AddComponent<Pursuer>();
        ui.ChaseTarget.Target = player;
        ui.ChaseTarget.Camera = camera;
        pursuer.gameObject.SetActive(false);

        // Canvas children are listed by show in this creation order.
        ui.HintText = Add<TMP_Text>("HintText", canvas);
        ui.RunText = Add<TMP_Text>("RunText", canvas);
        ui.RunText.text = "БЕГИ!";
        var dialogue = Make("DialoguePanel", canvas);
        ui.DialoguePanel = dialogue.gameObject;
        Add<TMP_Text>("DialogueText", dialogue).text = "За спиной что-то проснулось. Не останавливайся.";
        ui.BtnDialogueContinue = Add<Button>("BtnDialogueContinue", dialogue);
        var pause = Make("PausePanel", canvas);
        ui.PausePanel = pause.gameObject;
        ui.BtnResume = Add<Button>("BtnResume", pause);
        ui.BtnSettingsPause = Add<Button>("BtnSettingsPause", pause);
        ui.BtnExitToMenu = Add<Button>("BtnExitToMenu", pause);
        ui.BtnPauseIcon = Add<Button>("BtnPauseIcon", canvas);
        Settings(ui, canvas);
        var victory = Make("VictoryPanel", canvas);
        ui.VictoryPanel = victory.gameObject;
        ui.VictoryTime = Add<TMP_Text>("VictoryTime", victory);
        ui.BtnVictoryRestart = Add<Button>("BtnVictoryRestart", victory);
        ui.BtnVictoryMenu = Add<Button>("BtnVictoryMenu", victory);
        var defeat = Make("DefeatPanel", canvas);
        ui.DefeatPanel = defeat.gameObject;
        ui.BtnDefeatRestart = Add<Button>("BtnDefeatRestart", defeat);
        ui.BtnDefeatMenu = Add<Button>("BtnDefeatMenu", defeat);
    }

    /// <summary>The UIManager with its canvas, sound sources and clips, as both scenes have it.</summary>
    static UIManager Interface(string music, out Transform canvas)
    {
        // The manager and the canvas are separate root objects; the canvas is not a child of the
        // manager.
        var ui = new GameObject("UIManager").AddComponent<UIManager>();
        canvas = Make("Canvas");
        ui.SfxSource = new GameObject("SfxSource").AddComponent<AudioSource>();
        ui.MusicSource = new GameObject("MusicSource").AddComponent<AudioSource>();
        ui.MusicSource.clip = Clip(music);
        ui.UiHoverClip = Clip("UiHover");
        ui.UiClickClip = Clip("UiClick");
        ui.UiBackClip = Clip("UiBack");
        ui.VictoryStinger = Clip("VictoryStinger");
        ui.DefeatStinger = Clip("DefeatStinger");
        ui.RunTextWhoosh = Clip("RunTextWhoosh");
        ui.DialogueBip = Clip("DialogueBip");
        return ui;
    }

    /// <summary>
    /// Only QualitySlider is changed from its defaults: whole values, with a maximum of 2.
    /// </summary>
    static void Settings(UIManager ui, Transform canvas)
    {
        var panel = Make("SettingsPanel", canvas);
        ui.SettingsPanel = panel.gameObject;
        ui.MusicSlider = Add<Slider>("MusicSlider", panel);
        ui.SfxSlider = Add<Slider>("SfxSlider", panel);
        ui.QualitySlider = Add<Slider>("QualitySlider", panel);
        ui.QualitySlider.maxValue = 2f;
        ui.QualitySlider.wholeNumbers = true;
        ui.QualityText = Add<TMP_Text>("QualityText", panel);
        ui.BtnBack = Add<Button>("BtnBack", panel);
    }

    /// <summary>A trigger across the floor, one deep, at <paramref name="z"/>.</summary>
    static void Zone(UIManager ui, string name, float z, TriggerZone.ZoneType type, string hint)
    {
        // A centre at y 1.5 with height 3 makes the trigger reach from the floor top at y 0 up to
        // y 3, across the floor's full 20 width.
        var zone = Make(name, null, new Vector3(0f, 1.5f, z));
        zone.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        var box = zone.gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(20f, 3f, 1f);
        var trigger = zone.gameObject.AddComponent<TriggerZone>();
        trigger.Type = type;
        trigger.HintMessage = hint;
        trigger.Manager = ui;
    }

    static void Solid(string name, Vector3 position, Vector3 size)
    {
        var solid = Make(name, null, position);
        solid.gameObject.layer = LevelLayer;
        solid.gameObject.AddComponent<BoxCollider>().size = size;
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps local values, and localPosition is set
    /// afterwards, so the position given is relative to the parent; a null parent makes a root
    /// object.
    /// </summary>
    static Transform Make(string name, Transform parent = null, Vector3 localPosition = default)
    {
        var transform = new GameObject(name).transform;
        transform.SetParent(parent, false);
        transform.localPosition = localPosition;
        return transform;
    }

    /// <summary>
    /// Each call makes a fresh child object named as given, holding only its Transform and the one
    /// component.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component, new() => Make(name, parent).gameObject.AddComponent<T>();

    /// <summary>
    /// A clip carries only a name; no sound data is made.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };
}
