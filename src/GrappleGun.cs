using UnityEngine;

/// <summary>
/// Grapple-хук. ЛКМ — выстрелить хуком в точку под прицелом. Если попали — игрок привязан
/// к точке (верёвка не растягивается длиннее длины на момент зацепа). Чтобы отцепиться — отпустите ЛКМ:
/// игрок получает импульс по горизонтальной инерции, а если она мала — по направлению камеры.
///
/// Стоит на игроке (префаб Player 3D) рядом с PlayerController.
/// </summary>
[RequireComponent(typeof(PlayerController), typeof(Rigidbody))]
public sealed class GrappleGun : MonoBehaviour
{
    [Header("Ссылки")]
    public Transform Camera;
    public LineRenderer RopeLine;
    public LayerMask GrappleMask;

    [Header("Параметры")]
    public float МаксДистанция = 25f;
    public float БустПриОтцепе = 2f;
    public float Кулдаун = 0.3f;
    public float ОтступЗацепа = 0.3f;
    /// <summary>Подкачка качания в висе: ускорение в сторону ввода игрока по касательной
    /// к верёвке. 0 = отключена.</summary>
    public float ПодкачкаВВисе = 0f;
    /// <summary>Сопротивление воздуха в висе: гасит скорость, перпендикулярную верёвке.
    /// 0 = без сопротивления.</summary>
    public float СопротивлениеВоздуха = 0.1f;

    [Header("Звуки крюка")]
    public AudioSource Sfx;
    public AudioClip FireClip;
    public AudioClip HitClip;
    public AudioClip ReleaseClip;

    private PlayerController _player;
    private Rigidbody _rb;
    private Vector3 _anchor;
    private float _ropeLength;
    private bool _attached;
    private float _cooldownTimer;

    /// <summary>Зацеплен ли хук.</summary>
    public bool IsAttached => _attached;

    private void Awake()
    {
        _player = GetComponent<PlayerController>();
        _rb = GetComponent<Rigidbody>();

        if (Camera == null && _player != null && _player.CameraPivot != null)
            Camera = _player.CameraPivot;

        if (RopeLine != null)
            RopeLine.enabled = false;
    }

    private void Update()
    {
        // With the game paused, clicks are ignored, so no hook is fired or released and the
        // cooldown stays frozen.
        if (Time.timeScale == 0f)
            return;

        if (_cooldownTimer > 0f)
            _cooldownTimer -= Time.deltaTime;

        if (Input.GetMouseButtonDown(0) && _cooldownTimer <= 0f)
            TryAttach();

        if (Input.GetMouseButtonUp(0) && _attached)
            Detach();

        // While hooked, input steering is allowed only on the ground, so in the air the swing
        // comes from the rope and gravity instead of being overwritten by walking speed.
        if (_attached && _player != null)
            _player.HorizontalControlEnabled = _player.IsGrounded;
    }

    private void FixedUpdate()
    {
        if (_attached)
            ApplyRopeForces();
    }

    private void LateUpdate()
    {
        if (RopeLine == null)
            return;

        if (!_attached)
        {
            if (RopeLine.enabled)
                RopeLine.enabled = false;
            return;
        }

        if (!RopeLine.enabled)
            RopeLine.enabled = true;

        // Runs in LateUpdate so the rope starts at the player's interpolated position for this
        // frame.
        RopeLine.SetPosition(0, transform.position);
        RopeLine.SetPosition(1, _anchor);
    }

    /// <summary>Лучом из камеры ищет точку зацепа. Длина верёвки фиксируется на момент
    /// зацепа. Звук выстрела играется всегда, звук попадания — только если попали.</summary>
    private void TryAttach()
    {
        if (Camera == null)
            return;

        if (Sfx != null && FireClip != null)
            Sfx.PlayOneShot(FireClip);

        var ray = new Ray(Camera.position, Camera.forward);
        if (Physics.Raycast(ray, out var hit, МаксДистанция, GrappleMask, QueryTriggerInteraction.Ignore))
        {
            // Точка привязки: отступ ОтступЗацепа от поверхности в сторону игрока.
            var toPlayer = transform.position - hit.point;
            float mag = toPlayer.magnitude;
            // If the hit point is almost at the player's position there is no direction to step
            // back along, so the anchor stays on the surface.
            _anchor = mag > 0.001f
                ? hit.point + (toPlayer / mag) * ОтступЗацепа
                : hit.point;
            _ropeLength = Vector3.Distance(transform.position, _anchor);

            // Keeps the rope at least 0.5 long, so a hook fired point-blank still gives the
            // constraint a usable radius.
            if (_ropeLength < 0.5f)
                _ropeLength = 0.5f;

            _attached = true;

            if (Sfx != null && HitClip != null)
                Sfx.PlayOneShot(HitClip, 0.8f);

            if (SimpleParticles.Instance != null)
                SimpleParticles.Instance.Burst(hit.point, new Color(1f, 0.9f, 0.3f, 1f),
                    5, 3f, 0.35f, 0.2f);

            if (_player != null)
                _player.HorizontalControlEnabled = _player.IsGrounded;
        }
    }

    /// <summary>Сбрасывает верёвку: игрок получает толчок по направлению горизонтальной
    /// скорости (маятниковая инерция сохраняется), а если она мала — по направлению камеры.</summary>
    private void Detach()
    {
        _attached = false;
        _cooldownTimer = Кулдаун;

        if (Sfx != null && ReleaseClip != null)
            Sfx.PlayOneShot(ReleaseClip);

        if (_player != null)
            _player.HorizontalControlEnabled = true;

        var velocity = _rb.velocity;
        var horizontalVelocity = new Vector3(velocity.x, 0f, velocity.z);
        Vector3 launchDirection;

        // A threshold of 1 on the squared magnitude means a horizontal speed above 1. Below that,
        // the push follows the camera's flat forward instead.
        if (horizontalVelocity.sqrMagnitude > 1f)
        {
            // Бустим в направлении маятниковой инерции, а не взгляда.
            launchDirection = horizontalVelocity.normalized;
        }
        else if (Camera != null)
        {
            var flatForward = Camera.forward;
            flatForward.y = 0f;

            // When looking straight up or down the flattened forward is near zero, so world
            // forward is used to avoid normalizing a zero vector.
            launchDirection = flatForward.sqrMagnitude > 0.0001f
                ? flatForward.normalized
                : Vector3.forward;
        }
        else
        {
            launchDirection = Vector3.forward;
        }

        _rb.AddForce(launchDirection * БустПриОтцепе, ForceMode.VelocityChange);
    }

    private void ApplyRopeForces()
    {
        Vector3 toAnchor = _anchor - transform.position;
        float dist = toAnchor.magnitude;

        if (dist < 0.001f)
            return;

        Vector3 ropeDir = toAnchor / dist;
        Vector3 velocity = _rb.velocity;

        // The rope only pulls and never pushes: the player is moved back only when farther out
        // than the rope length, so inside that radius they move freely.
        if (dist > _ropeLength)
        {
            Vector3 constrainedPos = _anchor - ropeDir * _ropeLength;
            _rb.MovePosition(constrainedPos);

            float radialSpeed = Vector3.Dot(velocity, ropeDir);

            // Only outward velocity is removed; inward and tangential velocity are kept, so the
            // swing survives when the rope snaps taut.
            if (radialSpeed < 0f)
            {
                velocity -= ropeDir * radialSpeed;
                _rb.velocity = velocity;
            }
        }

        // Подкачка качания в висе: направление = ввод игрока, спроецированный на касательную
        // к верёвке. ForceMode.Acceleration — не зависит от массы. На земле не действует.
        if (ПодкачкаВВисе > 0f && _player != null && Camera != null && !_player.IsGrounded)
        {
            float inX = _player.InputX;
            float inZ = _player.InputZ;

            if (inX * inX + inZ * inZ > 0.01f)
            {
                var inputWorld = Camera.forward * inZ + Camera.right * inX;
                inputWorld.y = 0f;

                // Спроецировать на касательную к верёвке: убрать часть, идущую вдоль неё
                float alongRope = Vector3.Dot(inputWorld, ropeDir);
                inputWorld -= ropeDir * alongRope;

                if (inputWorld.sqrMagnitude > 0.0001f)
                {
                    inputWorld.Normalize();
                    _rb.AddForce(inputWorld * ПодкачкаВВисе, ForceMode.Acceleration);
                }
            }
        }

        // Сопротивление воздуха: линейное торможение скорости, перпендикулярной верёвке.
        if (СопротивлениеВоздуха > 0f)
        {
            // The velocity here is read before the clamp above, so the drag works on the speed
            // from the start of this step.
            var tangentVelocity = velocity - ropeDir * Vector3.Dot(velocity, ropeDir);

            if (tangentVelocity.sqrMagnitude > 0.0001f)
            {
                // Damping takes fixedDeltaTime times the coefficient as a fraction per step. For
                // example 0.1 × 0.02 = 0.002 of the tangential speed per step, clamped so it never
                // reverses the motion.
                float brakeT = Mathf.Clamp01(СопротивлениеВоздуха * Time.fixedDeltaTime);
                _rb.AddForce(-tangentVelocity * brakeT, ForceMode.VelocityChange);
            }
        }
    }
}
