/*
 * Drives a first-person rigidbody character. Update reads mouse look and raw input each frame and
 * queues jump and dash requests; FixedUpdate refreshes the ground check and then applies landing
 * effects, jump, dash and horizontal movement in that order. The input fields and queued flags are
 * the state shared by the two loops, and the physics step clears each queue once it has read it.
 * Camera bob, shake and the field-of-view kick change the camera's local position and Camera
 * component every frame. Other components read grounded state and input through the public
 * properties and can switch off horizontal steering with HorizontalControlEnabled.
 */
using UnityEngine;

/// <summary>
/// Управление 3D-персонажем в стиле Minecraft. Камера от первого лица, мышь — обзор,
/// WASD — движение, пробел — прыжок, ПКМ в воздухе — рывок, ЛКМ — grapple-хук (см. <see cref="GrappleGun"/>).
/// Стоит на игроке рядом с Rigidbody и CapsuleCollider.
/// </summary>
[RequireComponent(typeof(Rigidbody), typeof(CapsuleCollider))]
public sealed class PlayerController : MonoBehaviour
{
    [Header("Ссылки")]
    public Transform Camera;
    public AudioClip DashClip;

    [Header("Звуки игрока")]
    public AudioSource Sfx;
    public AudioClip[] FootstepClips;   // вариативные сэмплы шагов — чтобы не резало слух
    public AudioClip JumpClip;
    public AudioClip LandClip;

    [Header("Движение")]
    public float СкоростьХодьбы = 5f;
    public float СкоростьСпринта = 9f;
    public float Ускорение = 80f;
    /// <summary>
    /// HandleMovement clamps only downward speed to minus this value; upward speed is not limited.
    /// </summary>
    public float МаксСкоростьПадения = 40f;

    [Header("Прыжок")]
    public float СилаПрыжка = 5f;
    /// <summary>
    /// Radius of the sphere that UpdateGrounded places at the bottom of the capsule's centre line.
    /// </summary>
    public float РадиусПроверкиЗемли = 0.28f;
    /// <summary>
    /// The default covers every layer; the player's own capsule is skipped inside UpdateGrounded
    /// instead.
    /// </summary>
    public LayerMask GroundMask = ~0;

    [Header("Рывок (ПКМ в воздухе)")]
    public float СкоростьРывка = 10f;
    public float КулдаунРывка = 0.3f;
    /// <summary>
    /// Seconds gravity stays off after a dash, counted down in FixedUpdate.
    /// </summary>
    public float ДлительностьБезГравитации = 0.2f;
    public float ФОВРывка = 75f;
    public float СкоростьФОВ = 12f;

    [Header("Камера")]
    public float ЧувствительностьМыши = 2f;
    /// <summary>
    /// Pitch in degrees is clamped between these two values in HandleLook.
    /// </summary>
    public float МинУголКамеры = -85f;
    public float МаксУголКамеры = 85f;

    [Header("Покачивание камеры")]
    public float БобХодьбыАмплитуда = 0.04f;
    public float БобХодьбыЧастота = 7f;
    public float БобСпринтаАмплитуда = 0.07f;
    public float БобСпринтаЧастота = 10f;
    /// <summary>
    /// Seconds of grounded movement between footstep sounds, with a separate value for sprinting.
    /// </summary>
    public float ШагИнтервалХодьбы = 0.5f;
    public float ШагИнтервалСпринта = 0.35f;

    [Header("Частицы при приземлении")]
    public Color ЦветПыли = new Color(0.55f, 0.55f, 0.58f, 1f);
    public int КоличествоПыли = 8;
    public float СкоростьПыли = 3f;
    public float ВремяЖизниПыли = 0.5f;
    public float РазмерПыли = 0.35f;

    [Header("Отладка")]
    public bool ДвижениеВключено = true;

    private Rigidbody _rb;
    private CapsuleCollider _col;
    /// <summary>
    /// Stays null if the camera transform has no Camera component, and HandleFov then does nothing.
    /// </summary>
    private Camera _camComponent;

    /// <summary>
    /// Seeded from the body's heading in Awake, so the first look update keeps the current facing.
    /// </summary>
    private float _yaw;
    private float _pitch;
    private bool _isGrounded;
    /// <summary>
    /// Holds the previous physics step's grounded value, so HandleLand reacts only to the change
    /// from airborne to grounded.
    /// </summary>
    private bool _wasGrounded;
    /// <summary>
    /// Set in Update and consumed in FixedUpdate, so a press that falls between physics steps is
    /// not lost.
    /// </summary>
    private bool _jumpQueued;
    private float _inputX;
    private float _inputZ;
    private bool _inputSprint;

    // Покачивание камеры / шаги
    private float _stepTimer;
    private float _bobTime;
    /// <summary>
    /// Camera local position captured in Awake; bob and shake are added to it each frame, so
    /// offsets never accumulate.
    /// </summary>
    private Vector3 _cameraBase;

    // Тряска камеры
    private float _shakeTime;
    private float _shakeIntensity;

    // Рывок
    private bool _dashQueued;
    private bool _dashAvailable = true;   // 1 рывок в воздухе, пополнение при земле
    private float _dashCooldown;
    private float _gravityOffTimer;
    private float _baseFov = 60f;
    private float _currentFovTarget;
    /// <summary>
    /// Set to 0.2 s by a dash; while it is positive the FOV target is ФОВРывка.
    /// </summary>
    private float _fovPunchTimer;

    /// <summary>Можно ли добавлять горизонтальную скорость с ввода. GrappleGun выключает
    /// управление, пока игрок висит на хуке в воздухе, и включает обратно при отцепе.</summary>
    public bool HorizontalControlEnabled { get; set; } = true;

    /// <summary>
    /// Value from the last FixedUpdate ground check.
    /// </summary>
    public bool IsGrounded => _isGrounded;
    public Rigidbody Body => _rb;
    public Transform CameraPivot => Camera;
    /// <summary>
    /// Raw axis values from the last Update, from -1 to 1.
    /// </summary>
    public float InputX => _inputX;
    public float InputZ => _inputZ;

    /// <summary>
    /// When false, jump presses are consumed without effect and HandleMovement returns early, which
    /// also skips the fall-speed clamp; dashing still works.
    /// </summary>
    public bool MovementEnabled
    {
        get => ДвижениеВключено;
        set => ДвижениеВключено = value;
    }

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _col = GetComponent<CapsuleCollider>();

        // Keeps collisions from tipping the capsule; yaw is set directly on the transform in
        // HandleLook.
        _rb.freezeRotation = true;
        _rb.interpolation = RigidbodyInterpolation.Interpolate;
        // Continuous detection lowers the chance of passing through thin colliders at dash speeds.
        _rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        _rb.useGravity = true;

        // Falls back to the first Camera found among the children.
        if (Camera == null)
        {
            var cam = GetComponentInChildren<Camera>();
            if (cam != null)
                Camera = cam.transform;
        }

        if (Camera != null)
        {
            _cameraBase = Camera.localPosition;
            _camComponent = Camera.GetComponent<Camera>();
            if (_camComponent != null)
            {
                _baseFov = _camComponent.fieldOfView;
                _currentFovTarget = _baseFov;
            }
        }

        _yaw = transform.eulerAngles.y;
    }

    private void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void Update()
    {
        // While paused with timeScale at zero, look, input, queuing and camera effects all stop.
        if (Time.timeScale == 0f)
            return;

        HandleLook();

        _inputX = Input.GetAxisRaw("Horizontal");
        _inputZ = Input.GetAxisRaw("Vertical");
        _inputSprint = Input.GetKey(KeyCode.LeftShift);

        if (Input.GetButtonDown("Jump"))
            _jumpQueued = true;

        // The cooldown runs on frame time here, while the dash itself is applied in FixedUpdate.
        if (_dashCooldown > 0f)
            _dashCooldown -= Time.deltaTime;

        // A dash is requested only in the air; HandleDash refills it on the ground, so one dash
        // per airborne phase unless RefillDash is called.
        if (Input.GetMouseButtonDown(1) && _dashAvailable && _dashCooldown <= 0f && !_isGrounded)
            _dashQueued = true;

        HandleFootsteps();
        HandleCameraEffects();
        HandleFov();
    }

    private void FixedUpdate()
    {
        // The previous value must be saved before UpdateGrounded overwrites it, and the ground
        // check must come first so landing, jump and dash see this step's state.
        _wasGrounded = _isGrounded;
        UpdateGrounded();
        HandleLand();
        HandleJump();
        HandleDash();
        // Runs after the dash, so with steering on the dash's horizontal speed is pulled back
        // toward the input speed on the following steps.
        HandleMovement();

        if (_gravityOffTimer > 0f)
        {
            _gravityOffTimer -= Time.fixedDeltaTime;
            if (_gravityOffTimer <= 0f)
                _rb.useGravity = true;
        }
    }

    private void HandleLook()
    {
        // Mouse axes are already per-frame deltas, so they are not scaled by deltaTime.
        float mouseX = Input.GetAxis("Mouse X") * ЧувствительностьМыши;
        float mouseY = Input.GetAxis("Mouse Y") * ЧувствительностьМыши;

        _yaw += mouseX;
        // Subtracted because moving the mouse up gives positive Y, while positive pitch about X
        // tilts the view down.
        _pitch -= mouseY;
        _pitch = Mathf.Clamp(_pitch, МинУголКамеры, МаксУголКамеры);

        // Yaw turns the body and pitch only the camera, so transform.forward used for movement
        // stays horizontal.
        transform.rotation = Quaternion.Euler(0f, _yaw, 0f);

        if (Camera != null)
            Camera.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
    }

    private void HandleFov()
    {
        if (_camComponent == null)
            return;

        if (_fovPunchTimer > 0f)
        {
            _fovPunchTimer -= Time.deltaTime;
            _currentFovTarget = ФОВРывка;
        }
        else
        {
            _currentFovTarget = _baseFov;
        }

        // Closes a fixed share of the remaining gap each frame: at 60 fps, 12 × 0.0167 ≈ 0.2 of
        // it; a factor above 1 is clamped by Lerp and snaps.
        _camComponent.fieldOfView = Mathf.Lerp(
            _camComponent.fieldOfView,
            _currentFovTarget,
            СкоростьФОВ * Time.deltaTime);
    }

    private void HandleCameraEffects()
    {
        if (Camera == null)
            return;

        var offset = Vector3.zero;

        // Bob runs only on the ground above 0.5 m/s; otherwise the phase resets so the next walk
        // starts from zero offset.
        if (_isGrounded)
        {
            float horizontalSpeed = new Vector2(_rb.velocity.x, _rb.velocity.z).magnitude;
            if (horizontalSpeed > 0.5f)
            {
                float freq = _inputSprint ? БобСпринтаЧастота : БобХодьбыЧастота;
                float amp = _inputSprint ? БобСпринтаАмплитуда : БобХодьбыАмплитуда;
                _bobTime += Time.deltaTime * freq;
                offset.y = Mathf.Sin(_bobTime) * amp;
                // Cosine of half the phase gives one side-to-side sway for every two vertical
                // bobs, at half the amplitude.
                offset.x = Mathf.Cos(_bobTime * 0.5f) * amp * 0.5f;
            }
            else
            {
                _bobTime = 0f;
            }
        }

        if (_shakeTime > 0f)
        {
            _shakeTime -= Time.deltaTime;
            // Shake fades linearly over its last 0.3 s; the dash shake of 0.15 s starts at 0.15 /
            // 0.3 = 0.5, so half of 0.05 intensity.
            float t = Mathf.Clamp01(_shakeTime / 0.3f);
            float intensity = _shakeIntensity * t;
            offset.x += (UnityEngine.Random.value - 0.5f) * 2f * intensity;
            offset.y += (UnityEngine.Random.value - 0.5f) * 2f * intensity;
        }

        Camera.localPosition = _cameraBase + offset;
    }

    /// <summary>Короткая тряска камеры.</summary>
    public void Shake(float intensity, float duration)
    {
        // Replaces any running shake instead of adding to it.
        _shakeIntensity = intensity;
        _shakeTime = duration;
    }

    /// <summary>Возвращает рывок в воздухе.</summary>
    public void RefillDash()
    {
        // Does not reset the dash cooldown.
        _dashAvailable = true;
    }

    private void HandleJump()
    {
        if (!_jumpQueued)
            return;

        // Consumed before the checks, so a press in the air is not kept until landing.
        _jumpQueued = false;

        if (!ДвижениеВключено)
            return;

        if (!_isGrounded)
            return;

        var velocity = _rb.velocity;
        // Vertical speed is set rather than added, so the jump is the same regardless of prior
        // falling speed.
        velocity.y = СилаПрыжка;
        _rb.velocity = velocity;

        if (Sfx != null && JumpClip != null)
            Sfx.PlayOneShot(JumpClip);
    }

    private void HandleDash()
    {
        if (_isGrounded)
            _dashAvailable = true;

        if (!_dashQueued)
            return;

        _dashQueued = false;

        if (!_dashAvailable)
            return;

        if (Camera == null)
            return;

        _dashAvailable = false;
        _dashCooldown = КулдаунРывка;

        // Uses the full camera forward including pitch, so looking down dashes downward; the boost
        // adds to the current velocity.
        var dashDir = Camera.forward;
        _rb.velocity += dashDir * СкоростьРывка;
        _rb.useGravity = false;
        _gravityOffTimer = ДлительностьБезГравитации;
        _fovPunchTimer = 0.2f;

        if (Sfx != null && DashClip != null)
            Sfx.PlayOneShot(DashClip);

        Shake(0.05f, 0.15f);
    }

    private void HandleMovement()
    {
        if (!ДвижениеВключено)
            return;

        Vector3 velocity = _rb.velocity;

        if (HorizontalControlEnabled)
        {
            var inputAxis = new Vector2(_inputX, _inputZ);
            // Normalised only above length 1, so diagonal keys don't exceed the chosen speed while
            // smaller analog values keep their size.
            if (inputAxis.sqrMagnitude > 1f)
                inputAxis.Normalize();

            float speed = _inputSprint ? СкоростьСпринта : СкоростьХодьбы;
            Vector3 desiredVelocity = (transform.right * inputAxis.x + transform.forward * inputAxis.y) * speed;
            Vector3 horizontalVelocity = new Vector3(velocity.x, 0f, velocity.z);
            // Caps the change per step: 80 × 0.02 s = 1.6 m/s at the default step, so about four
            // steps from rest to walking speed 5; the same rate applies in the air.
            horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, desiredVelocity,
                Ускорение * Time.fixedDeltaTime);

            velocity.x = horizontalVelocity.x;
            velocity.z = horizontalVelocity.z;
        }

        if (velocity.y < -МаксСкоростьПадения)
            velocity.y = -МаксСкоростьПадения;

        // Written back even when steering is off, so the fall clamp still applies while hanging on
        // the hook.
        _rb.velocity = velocity;
    }

    private void HandleFootsteps()
    {
        if (!_isGrounded)
        {
            _stepTimer = 0f;
            return;
        }

        float horizontalSpeedSqr = new Vector2(_rb.velocity.x, _rb.velocity.z).sqrMagnitude;
        // Compared squared, so the threshold is about 0.71 m/s, unlike the 0.5 m/s used for camera
        // bob.
        if (horizontalSpeedSqr < 0.5f)
        {
            _stepTimer = 0f;
            return;
        }

        _stepTimer += Time.deltaTime;
        float interval = _inputSprint ? ШагИнтервалСпринта : ШагИнтервалХодьбы;

        if (_stepTimer >= interval)
        {
            // Resetting to zero means the first step sounds one full interval after movement
            // starts.
            _stepTimer = 0f;

            if (Sfx != null && FootstepClips != null && FootstepClips.Length > 0)
            {
                var clip = FootstepClips[UnityEngine.Random.Range(0, FootstepClips.Length)];
                if (clip != null)
                    Sfx.PlayOneShot(clip, 0.7f);
            }
        }
    }

    private void HandleLand()
    {
        if (_wasGrounded || !_isGrounded)
            return;

        if (Sfx != null && LandClip != null)
            Sfx.PlayOneShot(LandClip);

        if (SimpleParticles.Instance != null)
        {
            // Dust is spawned a fixed 0.9 units below the transform origin, independent of the
            // collider's size.
            var pos = transform.position + Vector3.down * 0.9f;
            SimpleParticles.Instance.Burst(pos, ЦветПыли, КоличествоПыли,
                СкоростьПыли, ВремяЖизниПыли, РазмерПыли, horizontal: true);
        }
    }

    private void UpdateGrounded()
    {
        // The sphere sits half the capsule height below its centre, at the bottom tip of the
        // capsule in local units.
        var center = transform.position + _col.center;
        float half = _col.height * 0.5f;

        int count = Physics.OverlapSphereNonAlloc(
            center + Vector3.down * half,
            РадиусПроверкиЗемли,
            _groundColliders,
            GroundMask,
            QueryTriggerInteraction.Ignore);

        _isGrounded = false;
        for (int i = 0; i < count; i++)
        {
            var col = _groundColliders[i];
            // The player's own capsule always overlaps this sphere when its layer is in the mask,
            // so any other collider counts as ground.
            if (col == null || col == _col) continue;
            _isGrounded = true;
            break;
        }
    }

    /// <summary>
    /// Reused buffer to avoid allocation each step; hits beyond eight are dropped, but only one
    /// entry can be the player's own collider.
    /// </summary>
    private readonly Collider[] _groundColliders = new Collider[8];
}
