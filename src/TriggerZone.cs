using UnityEngine;

/// <summary>
/// Триггер-зона: при входе первого же игрока выполняет действие (Hint / Dialogue / Door).
/// Должен иметь Collider с IsTrigger = true и Rigidbody (можно кинематический).
/// </summary>
public sealed class TriggerZone : MonoBehaviour
{
    public enum ZoneType
    {
        Hint,      // показать подсказку
        Dialogue,  // инициировать диалог
        Door       // победа — открыть финальную дверь
    }

    [Header("Настройки")]
    public ZoneType Type;
    public string HintMessage = "";
    public UIManager Manager;

    private bool _fired;

    private void OnTriggerEnter(Collider other)
    {
        if (_fired)
            return;

        var player = other.GetComponent<PlayerController>();
        if (player == null)
            return;

        // Without a manager the zone is not marked as used, so a later entry can still fire once a
        // manager is assigned.
        if (Manager == null)
            return;

        // Each zone fires only once, on the first player collider to enter.
        _fired = true;

        switch (Type)
        {
            case ZoneType.Hint:
                Manager.SetHint(HintMessage);
                break;
            case ZoneType.Dialogue:
                Manager.ShowDialogue();
                break;
            case ZoneType.Door:
                Manager.ShowVictory();
                break;
        }
    }
}
