/*
 * One MonoBehaviour runs both the main menu and the game screens, and decides in Awake which role
 * it plays by whether a PlayerController exists in the scene. Awake wires the button and slider
 * listeners and restores saved volumes and quality from PlayerPrefs. In the game scene it also
 * hides the overlays, picks the pursuer and chooses a spawn or checkpoint position, which Start
 * then applies to the player. Update checks for falling below the world limit or being caught,
 * advances the run timer and routes Escape. Pause, dialogue and end screens freeze time with
 * Time.timeScale = 0 and unlock the cursor. The checkpoint flag is set when a dialogue closes and
 * cleared on Play, on return to the menu and on victory, so Restart after a defeat resumes from
 * the checkpoint.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public sealed class UIManager : MonoBehaviour
{
    [Header("=== МЕНЮ (сцена MainMenu) ===")]
    public GameObject MainMenuPanel;
    public GameObject SettingsPanel;
    public Button BtnPlay;
    public Button BtnSettings;
    public Button BtnExit;
    public Button BtnBack;

    [Header("Слайдеры настроек")]
    public Slider MusicSlider;
    public Slider SfxSlider;
    public Slider QualitySlider;
    public TMP_Text QualityText;

    [Header("=== ИГРА (сцена Game) ===")]
    public TMP_Text HintText;
    public TMP_Text RunText;
    public GameObject DialoguePanel;
    public Button BtnDialogueContinue;
    public GameObject PausePanel;
    public Button BtnPauseIcon;
    public Button BtnResume;
    public Button BtnSettingsPause;
    public Button BtnExitToMenu;

    [Header("Победа")]
    public GameObject VictoryPanel;
    public TMP_Text VictoryTime;
    public Button BtnVictoryRestart;
    public Button BtnVictoryMenu;

    [Header("Поражение")]
    public GameObject DefeatPanel;
    public Button BtnDefeatRestart;
    public Button BtnDefeatMenu;
    /// <summary>
    /// When the player's Y drops below this value, Update shows defeat; the default is -50.
    /// </summary>
    public float МироваяГраницаY = -50f;

    [Header("Погоня")]
    public Pursuer ChaseTarget;

    [Header("Спавн и чекпоинт")]
    public Transform SpawnPoint;
    public Transform CheckpointPoint;

    [Header("Сцены")]
    public string GameSceneName = "Game";
    public string MenuSceneName = "MainMenu";

    [Header("Звуки UI")]
    public AudioSource SfxSource;
    public AudioClip UiHoverClip;
    public AudioClip UiClickClip;
    public AudioClip UiBackClip;
    public AudioClip VictoryStinger;
    public AudioClip DefeatStinger;
    public AudioClip RunTextWhoosh;
    public AudioClip DialogueBip;

    [Header("Музыка и атмосфера")]
    public AudioSource MusicSource;

    [Header("Отладка")]
    public bool НачатьСПаники = false;

    /// <summary>
    /// PlayerPrefs keys that outlive scene loads; CheckpointKey holds 1 after a dialogue has been
    /// closed and 0 once it is cleared.
    /// </summary>
    const string MusicKey     = "MusicVolume";
    const string SfxKey       = "SfxVolume";
    const string QualityKey   = "QualityLevel";
    const string CheckpointKey = "CheckpointReached";

    /// <summary>
    /// True only when Awake found a PlayerController; Update does nothing in the menu scene.
    /// </summary>
    bool _inGame;
    /// <summary>
    /// Counts scaled time only while timeScale is above zero and no end screen is shown, so pauses
    /// and dialogues are left out of the victory time.
    /// </summary>
    float _timer;
    /// <summary>
    /// Seconds left before RunText hides; it counts down in unscaled time.
    /// </summary>
    float _runTextTimer;
    /// <summary>
    /// Latch that lets only one end screen appear and stops the timer; only a scene reload, through
    /// Awake, clears it.
    /// </summary>
    bool _endShown;
    Pursuer _pursuer;
    PlayerController _cachedPlayer;
    AudioSource _playerSfx;
    /// <summary>
    /// Carry the position chosen in Awake over to Start, where the teleport is done.
    /// </summary>
    bool _needTeleport;
    Vector3 _teleportPos;

    void Awake()
    {
        if (BtnPlay != null) BtnPlay.onClick.AddListener(OnPlay);
        if (BtnSettings != null) BtnSettings.onClick.AddListener(OpenSettings);
        if (BtnExit != null) BtnExit.onClick.AddListener(OnExit);
        if (BtnBack != null) BtnBack.onClick.AddListener(CloseSettings);

        if (BtnPauseIcon != null)   BtnPauseIcon.onClick.AddListener(Pause);
        if (BtnResume != null)      BtnResume.onClick.AddListener(Resume);
        if (BtnSettingsPause != null) BtnSettingsPause.onClick.AddListener(OpenSettings);
        if (BtnExitToMenu != null)  BtnExitToMenu.onClick.AddListener(ToMenu);

        if (BtnDialogueContinue != null) BtnDialogueContinue.onClick.AddListener(CloseDialogue);
        if (BtnVictoryRestart != null)   BtnVictoryRestart.onClick.AddListener(Restart);
        if (BtnVictoryMenu != null)      BtnVictoryMenu.onClick.AddListener(ToMenu);
        if (BtnDefeatRestart != null)    BtnDefeatRestart.onClick.AddListener(Restart);
        if (BtnDefeatMenu != null)       BtnDefeatMenu.onClick.AddListener(ToMenu);

        AttachUiSound(BtnPlay, UiClickClip);
        AttachUiSound(BtnSettings, UiClickClip);
        AttachUiSound(BtnExit, UiClickClip);
        AttachUiSound(BtnBack, UiBackClip);
        AttachUiSound(BtnPauseIcon, UiClickClip);
        AttachUiSound(BtnResume, UiClickClip);
        AttachUiSound(BtnSettingsPause, UiClickClip);
        AttachUiSound(BtnExitToMenu, UiClickClip);
        AttachUiSound(BtnDialogueContinue, UiClickClip);
        AttachUiSound(BtnVictoryRestart, UiClickClip);
        AttachUiSound(BtnVictoryMenu, UiClickClip);
        AttachUiSound(BtnDefeatRestart, UiClickClip);
        AttachUiSound(BtnDefeatMenu, UiClickClip);

        if (MusicSlider != null) MusicSlider.onValueChanged.AddListener(OnMusicChanged);
        if (SfxSlider != null) SfxSlider.onValueChanged.AddListener(OnSfxChanged);
        if (QualitySlider != null) QualitySlider.onValueChanged.AddListener(OnQualityChanged);

        // Defaults used when nothing is saved: music 0.7, effects 0.9, quality 2.
        float m = PlayerPrefs.GetFloat(MusicKey, 0.7f);
        float s = PlayerPrefs.GetFloat(SfxKey, 0.9f);
        int q = PlayerPrefs.GetInt(QualityKey, 2);
        // SetValueWithoutNotify keeps the listeners registered above from firing and writing the
        // values back, so the volumes and quality are applied by hand below.
        if (MusicSlider != null) MusicSlider.SetValueWithoutNotify(m);
        if (SfxSlider != null) SfxSlider.SetValueWithoutNotify(s);
        if (QualitySlider != null) QualitySlider.SetValueWithoutNotify(q);
        if (MusicSource != null) MusicSource.volume = m;
        if (SfxSource != null) SfxSource.volume = s;
        ApplyQuality(q);

        _cachedPlayer = FindObjectOfType<PlayerController>();
        _inGame = _cachedPlayer != null;

        if (_inGame && _cachedPlayer != null)
            _playerSfx = _cachedPlayer.Sfx;
        // The player's own AudioSource follows the effects volume, so SfxSlider also changes it
        // later.
        if (_playerSfx != null)
            _playerSfx.volume = s;

        if (_inGame)
        {
            if (PausePanel != null) PausePanel.SetActive(false);
            if (DialoguePanel != null) DialoguePanel.SetActive(false);
            if (SettingsPanel != null) SettingsPanel.SetActive(false);
            if (VictoryPanel != null) VictoryPanel.SetActive(false);
            if (DefeatPanel != null) DefeatPanel.SetActive(false);
            if (RunText != null) RunText.gameObject.SetActive(false);

            _pursuer = ChaseTarget;
            if (_pursuer == null)
                _pursuer = FindObjectOfType<Pursuer>();
            _timer = 0f;
            _endShown = false;

            // With the flag set, the player starts at CheckpointPoint and the chaser is active at
            // once. Every Dialogue zone is disabled so that dialogue cannot fire again, and the
            // hint is hidden. If the flag is set but CheckpointPoint is null, SpawnPoint is used.
            bool checkpointReached = PlayerPrefs.GetInt(CheckpointKey, 0) == 1;
            if (checkpointReached && CheckpointPoint != null)
            {
                _needTeleport = true;
                _teleportPos = CheckpointPoint.position;
                if (ChaseTarget != null)
                    ChaseTarget.gameObject.SetActive(true);

                TriggerZone[] zones = FindObjectsOfType<TriggerZone>();
                foreach (var z in zones)
                {
                    if (z.Type == TriggerZone.ZoneType.Dialogue)
                        z.gameObject.SetActive(false);
                }
                if (HintText != null) HintText.gameObject.SetActive(false);
            }
            else if (SpawnPoint != null)
            {
                _needTeleport = true;
                _teleportPos = SpawnPoint.position;
            }

            // timeScale carries over between scenes, so the game scene always starts unpaused.
            Time.timeScale = 1f;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            if (MusicSource != null && MusicSource.clip != null)
            {
                MusicSource.loop = true;
                MusicSource.Play();
            }

            if (НачатьСПаники && RunText != null) ShowRunText();
        }
        else
        {
            if (MainMenuPanel != null) MainMenuPanel.SetActive(true);
            if (SettingsPanel != null) SettingsPanel.SetActive(false);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    void Start()
    {
        // The teleport happens in Start, after every object in the scene has finished Awake.
        if (_needTeleport)
        {
            TeleportPlayer(_teleportPos);
            _needTeleport = false;
        }
    }

    void Update()
    {
        if (!_inGame) return;

        // Checked only before an end screen is shown, so ShowDefeat is not called on every frame
        // after a fall.
        if (!_endShown && _cachedPlayer != null && _cachedPlayer.transform.position.y < МироваяГраницаY)
            ShowDefeat();

        if (Time.timeScale > 0f && !_endShown)
            _timer += Time.deltaTime;
        if (_runTextTimer > 0f)
        {
            // Unscaled time lets the run text hide on schedule even while the game is paused.
            _runTextTimer -= Time.unscaledDeltaTime;
            if (_runTextTimer <= 0f && RunText != null)
                RunText.gameObject.SetActive(false);
        }

        if (!_endShown && _pursuer != null && _pursuer.IsCaught)
            ShowDefeat();

        // Escape order: settings close first, which in game reopens the pause panel, then pause
        // resumes. It is ignored while a dialogue or an end screen is showing, and otherwise it
        // pauses. Settings opened from pause take two presses to get back into play.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (SettingsPanel != null && SettingsPanel.activeSelf) { CloseSettings(); return; }
            if (PausePanel != null && PausePanel.activeSelf) { Resume(); return; }
            if (DialoguePanel != null && DialoguePanel.activeSelf) return;
            if (_endShown) return;
            Pause();
        }
    }

    /// <summary>
    /// Clears the velocities and sets both the Rigidbody and the transform position, so the body
    /// and transform agree at once and no momentum carries over.
    /// </summary>
    void TeleportPlayer(Vector3 pos)
    {
        if (_cachedPlayer == null) return;
        Rigidbody rb = _cachedPlayer.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.position = pos;
        }
        _cachedPlayer.transform.position = pos;
    }

    /// <summary>
    /// Adds hover and click sounds through an EventTrigger, creating one if missing. The hover
    /// plays UiHoverClip at 0.4 volume and the click plays the given clip, apart from the onClick
    /// handlers.
    /// </summary>
    void AttachUiSound(Button btn, AudioClip clickClip)
    {
        if (btn == null) return;
        EventTrigger trigger = btn.GetComponent<EventTrigger>();
        if (trigger == null) trigger = btn.gameObject.AddComponent<EventTrigger>();

        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        entry.callback.AddListener((_) => PlayHover());
        trigger.triggers.Add(entry);

        EventTrigger.Entry entryClick = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
        entryClick.callback.AddListener((_) => PlayClip(clickClip));
        trigger.triggers.Add(entryClick);
    }

    void PlayHover() => PlayClip(UiHoverClip, 0.4f);
    void PlayClip(AudioClip clip, float volume = 1f)
    {
        // Missing clips or a missing SfxSource are skipped without playing anything.
        if (clip == null || SfxSource == null) return;
        SfxSource.PlayOneShot(clip, volume);
    }

    void OnPlay()
    {
        // Clearing the flag makes a new game start at SpawnPoint.
        PlayerPrefs.SetInt(CheckpointKey, 0);
        SceneManager.LoadScene(GameSceneName);
    }

    void OpenSettings()
    {
        if (SettingsPanel != null) SettingsPanel.SetActive(true);
        // The panel that opened settings is hidden: the main menu outside the game, the pause
        // panel in it.
        if (!_inGame && MainMenuPanel != null) MainMenuPanel.SetActive(false);
        if (_inGame && PausePanel != null) PausePanel.SetActive(false);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// timeScale is not touched, so in game the play stays paused on the pause panel.
    /// </summary>
    void CloseSettings()
    {
        if (SettingsPanel != null) SettingsPanel.SetActive(false);
        if (_inGame)
        {
            if (PausePanel != null) PausePanel.SetActive(true);
        }
        else
        {
            if (MainMenuPanel != null) MainMenuPanel.SetActive(true);
        }
    }

    void OnMusicChanged(float v)
    {
        PlayerPrefs.SetFloat(MusicKey, v);
        if (MusicSource != null) MusicSource.volume = v;
    }

    void OnSfxChanged(float v)
    {
        PlayerPrefs.SetFloat(SfxKey, v);
        if (SfxSource != null) SfxSource.volume = v;
        if (_playerSfx != null) _playerSfx.volume = v;
    }

    void OnQualityChanged(float v)
    {
        // The slider value is rounded to a level index, for example 1.6 becomes 2.
        int q = Mathf.RoundToInt(v);
        PlayerPrefs.SetInt(QualityKey, q);
        ApplyQuality(q);
    }

    void ApplyQuality(int q)
    {
        QualitySettings.SetQualityLevel(q, true);
        if (QualityText != null)
            QualityText.text = q switch { 0 => "НИЗКОЕ", 1 => "СРЕДНЕЕ", _ => "ВЫСОКОЕ" };
    }

    void OnExit()
    {
        Application.Quit();
    }

    void Pause()
    {
        if (PausePanel != null) PausePanel.SetActive(true);
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void Resume()
    {
        if (PausePanel != null) PausePanel.SetActive(false);
        if (SettingsPanel != null) SettingsPanel.SetActive(false);
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void ToMenu()
    {
        // Clears the checkpoint and resets timeScale, which otherwise would stay at 0 from the
        // pause into the menu scene.
        PlayerPrefs.SetInt(CheckpointKey, 0);
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        SceneManager.LoadScene(MenuSceneName);
    }

    /// <summary>
    /// Reloads the current scene but keeps the checkpoint flag, so after a defeat the player
    /// returns to the checkpoint once a dialogue has been closed.
    /// </summary>
    void Restart()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void SetHint(string text)
    {
        if (HintText == null) return;
        // Null becomes an empty text, and the hint is hidden for null or empty input.
        HintText.text = text ?? "";
        HintText.gameObject.SetActive(!string.IsNullOrEmpty(text));
    }

    /// <summary>
    /// Freezes time and frees the cursor; Escape is ignored while this panel is open, so
    /// BtnDialogueContinue is the way out.
    /// </summary>
    public void ShowDialogue()
    {
        if (DialoguePanel != null) DialoguePanel.SetActive(true);
        PlayClip(DialogueBip);
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void CloseDialogue()
    {
        if (DialoguePanel != null) DialoguePanel.SetActive(false);
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // On the first close the inactive chaser is switched on and the run text shown; later
        // closes only resume play.
        if (ChaseTarget != null && !ChaseTarget.gameObject.activeSelf)
        {
            ChaseTarget.gameObject.SetActive(true);
            ShowRunText();
        }

        // Each close saves the checkpoint, so Restart from here on uses CheckpointPoint.
        PlayerPrefs.SetInt(CheckpointKey, 1);
    }

    public void ShowRunText()
    {
        if (RunText == null) return;
        RunText.gameObject.SetActive(true);
        PlayClip(RunTextWhoosh);
        // The run text stays for 2 seconds of unscaled time; Shake is called with 0.12 and 0.4.
        _runTextTimer = 2f;
        if (_cachedPlayer != null)
            _cachedPlayer.Shake(0.12f, 0.4f);
    }

    public void ShowVictory()
    {
        if (_endShown) return;
        _endShown = true;
        // Victory clears the checkpoint, so a later restart begins from the spawn again.
        PlayerPrefs.SetInt(CheckpointKey, 0);
        if (RunText != null) RunText.gameObject.SetActive(false);
        if (HintText != null) HintText.gameObject.SetActive(false);
        if (MusicSource != null) MusicSource.Stop();
        PlayClip(VictoryStinger);
        if (VictoryTime != null)
        {
            // Splits the scaled run time into minutes and seconds; for example 75.5 s gives min 1
            // and sec 15.5, which formats as "01:15.50".
            int min = Mathf.FloorToInt(_timer / 60f);
            float sec = _timer - min * 60f;
            VictoryTime.text = string.Format("Время: {0:00}:{1:00.00}", min, sec);
        }
        if (VictoryPanel != null) VictoryPanel.SetActive(true);
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void ShowDefeat()
    {
        // Unlike victory, defeat leaves the checkpoint flag as it is, so Restart keeps the
        // player's progress.
        if (_endShown) return;
        _endShown = true;
        if (RunText != null) RunText.gameObject.SetActive(false);
        if (HintText != null) HintText.gameObject.SetActive(false);
        if (MusicSource != null) MusicSource.Stop();
        PlayClip(DefeatStinger);
        if (DefeatPanel != null) DefeatPanel.SetActive(true);
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
