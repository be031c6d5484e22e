using BepInEx;
using BepInEx.Configuration;
using Xunit;
using static GoldenAura.Plugin;

// The jobs, typed into the start; one class, so one at a time, as the engine's state is static.
public class Jobs
{
    private readonly StringWriter _screen = new();
    private static string Cfg => Path.Combine(Paths.ConfigPath, GUID + ".cfg");
    private static Player Me => Player.m_localPlayer;

    public Jobs() => Start("");

    private void Start(string cfg)
    {
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Cfg, cfg);
        Console.SetOut(_screen);
        Host.Start(100f, 100f);
    }

    private string Type(params string[] lines)
    {
        _screen.GetStringBuilder().Clear();
        Array.ForEach(lines, Host.Type);
        return _screen.ToString();
    }

    [Fact]
    public void Load_binds_each_setting_and_keeps_a_value_already_in_the_file()
    {
        Start("[Aura]\nBonusDano = 70");
        Assert.Matches(@"BonusDano = 70(.|\n)*\[Visual(.|\n)*\[Cor do Jogador(.|\n)*\[Aura Sombria(.|\n)*\[Chamas de Tocha]\n\n## Usa o fogo.*\nAtivar = True", File.ReadAllText(Cfg));
        Assert.All(new ConfigEntryBase[] { EitrStart, EitrPerSec, DamageBonus }, e => Assert.True(((ConfigurationManagerAttributes)e.Description.Tags[0]).IsAdminOnly));
    }

    [Fact]
    public void H_turns_the_golden_aura_on()
    {
        Assert.Matches("^eitr 79.93/100, camera shake 1.5\n  Aura Dourada: damage x1.50, \"\\+50% de dano. Gasta 4 de eitr por segundo.\"\n  Player mode 1.*\n"
            + "    AuraDourada: light FFD21AFF, range 7, intensity 2...\n(.* FFD21A73, .*, emitted 30\n){3}$", Type("H"));
        Assert.NotNull(Me.GetSEMan().m_statusEffects[0].m_icon);
    }

    [Fact]
    public void J_turns_the_dark_aura_on_and_a_switch_costs_nothing()
    {
        Assert.Matches("Aura Sombria: damage x1.50.*\n  Player mode 2.*\n    AuraSombria: light 8A2BE2FF.*\n.*smoke 050508D9.*\n.*flames 8A2BE2FF", Type("J"));
        Assert.Matches("^eitr 79.87.*\n  Aura Dourada.*\n  Player mode 1.*\n    AuraDourada", Type("H"));
    }

    [Fact]
    public void The_active_key_again_turns_it_off() => Assert.EndsWith("0\n  Player mode 0, FFD21A 050508 8A2BE2\n", Type("J", "J"));

    [Fact]
    public void No_eitr_too_little_eitr_the_chat_or_death_turn_nothing_on()
    {
        Me.m_maxEitr = 0f;
        Assert.StartsWith("[Center] Você não tem eitr. Coma algo que dê eitr.\neitr 100.00/0,", Type("H"));
        (Me.m_maxEitr, Me.m_eitr) = (100f, 19f);
        Assert.StartsWith("[Center] Eitr insuficiente para a aura.\neitr 19.00/100,", Type("H"));
        (Me.m_eitr, Me.m_chatOpen) = (100f, true);
        Type("J");
        (Me.m_chatOpen, Me.m_dead) = (false, true);
        Assert.Equal("eitr 100.00/100, camera shake 0\n  Player mode 0, FFD21A 050508 8A2BE2\n", Type("J"));
    }

    [Fact]
    public void Eitr_drains_while_on_and_running_out_turns_it_off()
    {
        Type("H");
        Assert.StartsWith("eitr 75.93/100", Type("wait 1"));
        Me.m_eitr = 0.05f;
        Assert.EndsWith("mode 0, FFD21A 050508 8A2BE2\n", Type("wait 0.02"));
    }

    [Fact]
    public void Shift_H_and_Shift_J_step_each_color_through_the_palette()
    {
        Assert.Matches("^.*dourada: #FF8C00\n(.*\n){2}.*sombria: #9B30FF\n.*\n  Player mode 0, FF8C00 050508 9B30FF\n$", Type("LeftShift+H", "LeftShift+J"));
        Assert.Contains("Cor = FF8C00", File.ReadAllText(Cfg));
        // Wrap; not in it; '#' and case; empty.
        foreach (var (palette, from, to) in new[] { ("A,B", "B", "A"), ("A;B", "C", "A"), ("#a #b", "#A", "b"), (" , ;", "C", "C") })
        {
            (Palette.Value, ColorHex.Value) = (palette, from);
            Type("LeftShift+H");
            Assert.Equal(to, ColorHex.Value);
        }
    }

    [Fact]
    public void Each_player_shows_the_aura_in_his_ZDO_even_without_a_local_player()
    {
        Player.m_localPlayer = null; // "nope" falls back to the settings' color
        Assert.Matches("Other mode 2, 1 000000 nope\n    AuraSombria: light 8A2BE2FF.*\n.*smoke 000000D9", Type("other 2 1 000000 nope"));
    }

    [Fact]
    public void The_look_follows_the_settings_while_on()
    {
        Type("H");
        (LightRange.Value, PulseAmount.Value, OuterFlames.Value, BodySize.Value) = (3f, 0f, false, 1f);
        (TorchRing.Value, TorchTint.Value, TorchFlare.Value, TorchScale.Value) = (1, 0f, true, 2f);
        Assert.Matches("range 3, intensity 2.20\n.*ChamasNoCorpo.*size 1,.*\n.*4 x flames FF801A73.*size 1,.*\n.*4 x flare.*\n$", Type("wait 0.02"));
        (DarkRim.Value, DarkLight.Value, DarkRing.Value, DarkSmokeLife.Value) = (false, 0f, 0, 2f);
        Assert.EndsWith("    AuraSombria\n      3 x smoke 050508D9, rate 6, size 0.675, life 6, emitted 30\n", Type("J"));
    }

    [Fact]
    public void Saving_the_file_reloads_it_and_a_failed_reload_keeps_the_old_values()
    {
        Type("H");
        foreach (var value in new[] { "80", "muito" })
        {
            File.WriteAllText(Cfg + "~", File.ReadAllText(Cfg).Replace("BonusDano = " + DamageBonus.Value, "BonusDano = " + value));
            File.Move(Cfg + "~", Cfg, true); // as editors save
            Thread.Sleep(1000);
            Assert.Contains("Aura Dourada: damage x1.80, \"+80% de dano.", Type("wait 0.02"));
        }
    }
}
