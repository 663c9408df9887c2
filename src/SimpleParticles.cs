/*
 * Serves bursts of fading circles from a fixed pool of sprite objects built once in Awake. Burst
 * hands out pool entries in ring order and gives each a velocity, lifetime and size; Update moves
 * each active entry under this component's own gravity, turns it to face the main camera, and
 * fades and shrinks it until its life ends. Callers reach it through the static Instance, which
 * the last instance to wake overwrites.
 */
using UnityEngine;

/// <summary>
/// Простая система частиц без Unity Particle Systems — пул спрайтов-кружков с подъёмом/разлётом.
/// Использование: SimpleParticles.Instance.Burst(position, color, count, speed, lifetime, size).
/// </summary>
public sealed class SimpleParticles : MonoBehaviour
{
    public static SimpleParticles Instance;

    [Header("Пул")]
    public int PoolSize = 32;
    public float Gravity = 3f;

    private Part[] _pool;
    /// <summary>
    /// Next pool entry to hand out; it wraps, so bursts larger than the free space restart the
    /// oldest entries.
    /// </summary>
    private int _cursor;
    private Sprite _sprite;
    private Transform _cam;

    private class Part
    {
        public GameObject Go;
        public SpriteRenderer Sr;
        public Vector3 Vel;
        public float Life;
        public float MaxLife;
        public float StartScale;
    }

    private void Awake()
    {
        Instance = this;
        _sprite = CreateCircleSprite();
        _pool = new Part[PoolSize];
        for (int i = 0; i < PoolSize; i++)
        {
            var go = new GameObject("P");
            go.transform.SetParent(transform, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = _sprite;
            // High sorting order places these sprites ahead of others that use lower sorting
            // values.
            sr.sortingOrder = 100;
            go.SetActive(false);
            _pool[i] = new Part { Go = go, Sr = sr };
        }
    }

    private void Start()
    {
        var cam = Camera.main;
        if (cam != null)
            _cam = cam.transform;
    }

    private Sprite CreateCircleSprite()
    {
        var tex = new Texture2D(16, 16, TextureFormat.RGBA32, false);
        var pixels = new Color32[16 * 16];
        var center = new Vector2(7.5f, 7.5f);
        // Alpha falls off as (1 − d/8)²: near 1 at the centre and about 0.004 at the middle of an
        // edge (d ≈ 7.5), giving a soft disc.
        float radius = 8f;
        for (int y = 0; y < 16; y++)
        {
            for (int x = 0; x < 16; x++)
            {
                float d = Vector2.Distance(new Vector2(x, y), center);
                float a = Mathf.Clamp01(1f - d / radius);
                a = a * a;
                pixels[y * 16 + x] = new Color32(255, 255, 255, (byte)(a * 255));
            }
        }
        tex.SetPixels32(pixels);
        tex.filterMode = FilterMode.Bilinear;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.Apply();
        // 16 pixels per unit makes the sprite one unit wide at scale 1, so the size argument is
        // the diameter in world units.
        return Sprite.Create(tex, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);
    }

    /// <summary>Запускает вспышку частиц.</summary>
    public void Burst(Vector3 pos, Color color, int count, float speed, float lifetime, float size,
        bool horizontal = false)
    {
        // Guards against calls made before Awake has built the pool.
        if (_pool == null) return;
        for (int i = 0; i < count; i++)
        {
            var p = _pool[_cursor];
            _cursor = (_cursor + 1) % _pool.Length;

            p.Go.SetActive(true);
            p.Go.transform.position = pos;
            p.Go.transform.localScale = Vector3.one * size;
            p.Sr.color = color;

            Vector3 dir;
            if (horizontal)
            {
                var circle = Random.insideUnitCircle;
                // Flat random direction with a 0.25 upward part before normalising, so dust
                // spreads along the ground and rises slightly; a near-zero sample falls back to
                // the right.
                if (circle.sqrMagnitude < 0.0001f) circle = Vector2.right;
                circle.Normalize();
                dir = new Vector3(circle.x, 0.25f, circle.y);
            }
            else
            {
                dir = Random.onUnitSphere;
                // Vertical part is forced into 0.2–0.9, so every burst particle starts moving
                // upward.
                dir.y = Mathf.Abs(dir.y) * 0.7f + 0.2f;
            }
            dir.Normalize();
            // Speed varies by ±30% and lifetime by ±20% per particle.
            p.Vel = dir * speed * Random.Range(0.7f, 1.3f);
            p.Life = 0f;
            p.MaxLife = lifetime * Random.Range(0.8f, 1.2f);
            p.StartScale = size;
        }
    }

    private void Update()
    {
        if (_pool == null) return;

        // Keeps looking for the main camera until one exists, since it may not have been present
        // in Start.
        if (_cam == null)
        {
            var cam = Camera.main;
            if (cam != null) _cam = cam.transform;
        }

        float dt = Time.deltaTime;
        for (int i = 0; i < _pool.Length; i++)
        {
            var p = _pool[i];
            if (!p.Go.activeSelf) continue;
            p.Life += dt;
            if (p.Life >= p.MaxLife)
            {
                p.Go.SetActive(false);
                continue;
            }
            p.Vel += Vector3.down * Gravity * dt;
            p.Go.transform.position += p.Vel * dt;

            if (_cam != null)
                p.Go.transform.rotation = _cam.rotation;

            // Alpha 1 − t replaces the passed color's alpha, and scale shrinks to half by the end;
            // at t = 0.5 alpha is 0.5 and scale 0.75 of the start.
            float t = p.Life / p.MaxLife;
            var c = p.Sr.color;
            c.a = 1f - t;
            p.Sr.color = c;
            p.Go.transform.localScale = Vector3.one * p.StartScale * (1f - t * 0.5f);
        }
    }
}
