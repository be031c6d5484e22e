// Stand-in for the game; no part of the plug-in.
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new();
    public float m_eitr, m_maxEitr;
    public bool m_dead, m_chatOpen;
    private readonly SEMan m_seman = new();

    private void Awake() => s_players.Add(this);
    private void OnDestroy() => s_players.Remove(this);
    public static List<Player> GetAllPlayers() => s_players;
    public bool IsDead() => m_dead;
    private bool TakeInput() => !m_chatOpen;
    public float GetMaxEitr() => m_maxEitr;
    public bool HaveEitr(float amount) => m_eitr >= amount;
    public void UseEitr(float eitr) => m_eitr = Math.Max(0f, m_eitr - eitr);
    public SEMan GetSEMan() => m_seman;
    public void Message(MessageHud.MessageType type, string msg, int amount, Sprite icon) => Console.WriteLine($"[{type}] {msg}");
}

public class SEMan
{
    public readonly List<StatusEffect> m_statusEffects = new();

    // The player gets a copy of the effect.
    public void AddStatusEffect(StatusEffect se, bool resetTime, int itemLevel, float skillLevel)
    {
        if (GetStatusEffect(se.NameHash()) == null) m_statusEffects.Add(se.Clone());
    }
    public void RemoveStatusEffect(int nameHash, bool quiet) => m_statusEffects.RemoveAll(s => s.NameHash() == nameHash);
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(s => s.NameHash() == nameHash);
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "", m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public int NameHash() => name.GetHashCode();
    public StatusEffect Clone() => (StatusEffect)MemberwiseClone();
}

public class SE_Stats : StatusEffect
{
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;
}

public class Skills { public enum SkillType { All } }

public class MessageHud { public enum MessageType { TopLeft, Center } }

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();
    public class ItemData
    {
        public SharedData m_shared = new();
        public class SharedData { public Sprite[] m_icons = []; }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();

    private void Awake()
    {
        instance = this;
        m_items.AddRange([new GameObject("Eitr"), new GameObject("Torch")]);
        m_items[0].AddComponent<ItemDrop>().m_itemData.m_shared.m_icons = [new Sprite()];
        foreach (var (part, color, size, life, rate) in new[] { ("flames", new Color(1f, 0.5f, 0.1f), 0.5f, 0.8f, 20f),
            ("flare", new Color(1f, 0.8f, 0.4f, 0.5f), 2f, 0.2f, 4f), ("smoke", new Color(0.3f, 0.3f, 0.3f, 0.5f), 1.5f, 3f, 6f) })
        {
            var ps = new GameObject(part).AddComponent<ParticleSystem>();
            ps.transform.SetParent(m_items[1].transform);
            (ps.main.startColor, ps.main.startSize, ps.main.startLifetime, ps.emission.rateOverTime) = (color, size, life, rate);
        }
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_shake;
    private void Awake() => instance = this;
    public void AddShake(Vector3 point, float range, float strength, bool continous) => m_shake = strength;
}

public class ZNetView : MonoBehaviour
{
    private readonly ZDO m_zdo = new();
    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    private readonly Dictionary<string, object> m_values = new();
    public void Set(string name, int value) => m_values[name] = value;
    public void Set(string name, string value) => m_values[name] = value;
    public int GetInt(string name, int defaultValue = 0) => m_values.GetValueOrDefault(name) is int i ? i : defaultValue;
    public string GetString(string name, string defaultValue = "") => m_values.GetValueOrDefault(name) as string ?? defaultValue;
}
