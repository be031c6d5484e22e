using GoldenAura;
using UnityEngine;

// The host's part: the game, the plug-in loaded as BepInEx does, and frames played.
public static class Host
{
    private static readonly List<GameObject> _world = new();
    private static Player _local, _other;

    // The start: a game with the plug-in, played from the lines typed.
    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? float.Parse(args[0]) : 100f, args.Length > 1 ? float.Parse(args[1]) : 100f);
        for (string line; (line = Console.ReadLine()) != null;) Type(line);
    }

    // A new game: what an earlier one made is gone.
    public static void Start(float eitr, float maxEitr)
    {
        _world.ForEach(UnityEngine.Object.Destroy);
        _world.Clear();
        New("ObjectDB").AddComponent<ObjectDB>();
        New("GameCamera").AddComponent<GameCamera>();
        (_local, _other) = (Player.m_localPlayer = Spawn("Player"), null);
        (_local.m_eitr, _local.m_maxEitr) = (eitr, maxEitr);
        New("BepInEx").AddComponent<Plugin>();
    }

    private static GameObject New(string name) { _world.Add(new GameObject(name)); return _world[^1]; }
    private static Player Spawn(string name) { var go = New(name); go.AddComponent<ZNetView>(); return go.AddComponent<Player>(); }
    private static string Hex(Color c) => string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(f => ((int)MathF.Round(f * 255f)).ToString("X2")));

    // Plays a line's frames (see README), then shows the screen.
    public static void Type(string line)
    {
        var w = (line + " ").Split(' ');
        if (w[0] == "wait")
            for (int i = (int)(float.Parse(w[1]) * 60); i > 0; i--) Frame.Play(1 / 60f);
        else if (w[0] == "other")
        {
            var z = (_other ??= Spawn("Other")).GetComponent<ZNetView>().GetZDO(); // as the network brings it
            z.Set(Plugin.ZAura, int.Parse(w[1]));
            z.Set(Plugin.ZColGold, w[2]);
            z.Set(Plugin.ZColSmoke, w[3]);
            z.Set(Plugin.ZColRim, w[4]);
            Frame.Play(1 / 60f);
        }
        else Frame.Play(1 / 60f, w[0].Split('+').Select(Enum.Parse<KeyCode>).ToArray());

        Console.WriteLine($"eitr {_local.m_eitr:0.00}/{_local.m_maxEitr}, camera shake {GameCamera.instance.m_shake}");
        GameCamera.instance.m_shake = 0f;
        foreach (SE_Stats se in _local.GetSEMan().m_statusEffects)
            Console.WriteLine($"  {se.m_name}: damage x{se.m_damageModifier:0.00}, \"{se.m_tooltip}\"");
        foreach (var p in Player.GetAllPlayers())
        {
            var z = p.GetComponent<ZNetView>().GetZDO();
            Console.WriteLine($"  {p.gameObject.name} mode {z.GetInt(Plugin.ZAura)}, {z.GetString(Plugin.ZColGold)} {z.GetString(Plugin.ZColSmoke)} {z.GetString(Plugin.ZColRim)}");
            foreach (Transform aura in p.transform)
            {
                var l = aura.GetComponent<Light>();
                Console.WriteLine($"    {aura.gameObject.name}" + (l == null ? "" : $": light {Hex(l.color)}, range {l.range}, intensity {l.intensity:0.00}"));
                foreach (var g in aura.Cast<Transform>().Select(t => t.GetComponent<ParticleSystem>()).GroupBy(ps => $"{ps.gameObject.name} {Hex(ps.main.startColor.color)}, "
                    + $"rate {ps.emission.rateOverTime.constant}, size {ps.main.startSize.constant:0.###}, life {ps.main.startLifetime.constant:0.##}, emitted {ps.particleCount}"))
                    Console.WriteLine($"      {g.Count()} x {g.Key}");
            }
        }
    }
}
