using UnityEngine;

/// <summary>
/// Погоня: объект (монстр) движется к <see cref="Target"/> (игрок) со скоростью
/// <see cref="Скорость"/>. Когда дистанция до игрока становится не больше
/// <see cref="ДистанцияДогона"/>, он считается догнавшим и останавливается.
/// Другие цели не атакует. Висит на самом монстре.
/// </summary>
public sealed class Pursuer : MonoBehaviour
{
    [Header("Движение")]
    public float Скорость = 6f;
    public float ДистанцияДогона = 1.5f;
    public bool СмотретьВКамеру = true;

    [Header("Ссылки")]
    public Transform Target;

    /// <summary>
    /// Камера от первого лица, в которую монстр смотрит всё время. Это локальная
    /// иллюзия: для игрока, который на камеру и так смотрит, монстр ощущается
    /// как стоящий прямо в кадре. Если null — скрипт найдёт <see cref="Camera.main"/>
    /// в <see cref="Awake"/>.
    /// </summary>
    public Transform Camera;

    [Header("Отладка")]
    public bool ЛогироватьОшибки = true;

    [SerializeField] private bool догоняет;

    private bool _resolved;

    /// <summary>Догнал ли монстр игрока (после входа в радиус погони).</summary>
    public bool IsCaught => догоняет;

    /// <summary>Дистанция до игрока.
    /// Если цели нет — float.MaxValue.</summary>
    public float DistanceToTarget => Target != null
        ? Vector3.Distance(transform.position, Target.position)
        : float.MaxValue;

    private void Awake()
    {
        ResolveReferences();
    }

    private void ResolveReferences()
    {
        if (Target == null)
        {
            var player = FindObjectOfType<PlayerController>();
            if (player != null)
                Target = player.transform;
        }

        if (Camera == null && UnityEngine.Camera.main != null)
            Camera = UnityEngine.Camera.main.transform;

        // Motion and chasing both need a target and a camera. If either is missing at Awake, the
        // object stays still for good, because the lookup is not repeated.
        _resolved = Target != null && Camera != null;

        if (!_resolved && ЛогироватьОшибки)
        {
            Debug.LogWarning(
                "[Pursuer] Не привязано: " +
                (Target == null ? "Target " : "") +
                (Camera == null ? "Camera " : "") +
                "— объект не будет двигаться/поворачиваться.", this);
        }
    }

    private void FixedUpdate()
    {
        if (!_resolved)
            return;

        // Once caught, the flag is never cleared here, so the monster stays stopped.
        if (догоняет)
            return;

        var toTarget = Target.position - transform.position;
        float distance = toTarget.magnitude;

        if (distance <= ДистанцияДогона)
        {
            догоняет = true;
            return;
        }

        // The position is moved directly rather than through physics, so walls do not stop it.
        // OnValidate keeps the catch distance at 0.1 or more, so the distance is never zero when
        // dividing.
        transform.position += (toTarget / distance) * (Скорость * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Разворачивает спрайт/меш монстра фасом к камере. Подбор rotation:
    /// LookRotation(toCamera) смотрит локальной Z (направление просмотра монстра) в сторону
    /// камеры; добавленный yaw=180° разворачивает меш, чтобы его нос смотрел на камеру.
    /// Если спрайт визуально смотрит не туда или задом наперёд, меняйте Quaternion.Euler здесь.
    /// </summary>
    private void LateUpdate()
    {
        if (!СмотретьВКамеру || Camera == null)
            return;

        var toCamera = Camera.position - transform.position;
        // Skipped when the camera is at the monster's position, since LookRotation has no
        // direction to face then.
        if (toCamera.sqrMagnitude <= 0.0001f)
            return;

        transform.rotation = Quaternion.LookRotation(toCamera) * Quaternion.Euler(0f, 180f, 0f);
    }

    private void OnValidate()
    {
        if (ДистанцияДогона < 0.1f)
            ДистанцияДогона = 0.1f;

        if (Скорость < 0f)
            Скорость = 0f;
    }
}
