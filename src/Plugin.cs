/*
 * Registers the mod's settings at startup and, once per frame, runs a golden or dark aura for the
 * local player, driven by eitr. Each frame while the player is alive, Update lazily creates one
 * shared stats status effect and publishes the player's colour choices to the player's ZDO. It
 * then reads the hotkeys to cycle a colour or switch modes, and drains eitr while a mode is on.
 * The mode lives in `_mode`, and Toggle broadcasts it under the `ZAura` key. EnsureSE must run
 * before Toggle because Toggle relies on `_se`, and Update guarantees that order.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace GoldenAura
{
    /// <summary>
    /// Every peer must run the mod with compatible versions, and admin-only entries are kept in
    /// sync from the server.
    /// </summary>
    [BepInPlugin(GUID, "Aura Dourada (Jalvalin)", "0.6.0")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    [SynchronizationMode(AdminOnlyStrictness.Always)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "jalvalin.goldenaura";
        /// <summary>
        /// Only Toggle writes this key, so other clients can read which aura each player has on.
        /// </summary>
        public const string ZAura = "pga_mode";      // 0 desligada, 1 dourada, 2 sombria

        // === dourada ===
        internal static ConfigEntry<KeyboardShortcut> Key;
        /// <summary>
        /// EitrStart is charged once when an aura turns on and EitrPerSec is drained every frame.
        /// DamageBonus is a percentage that ApplyStats turns into a multiplier.
        /// </summary>
        internal static ConfigEntry<float> EitrStart, EitrPerSec, DamageBonus;
        /// <summary>
        /// The hex may carry a leading '#'. CycleColor rewrites it, and AuraColor falls back to
        /// gold if it fails to parse.
        /// </summary>
        internal static ConfigEntry<string> ColorHex;
        internal static ConfigEntry<float> Size, Height, Rate, Speed, LightRange, LightIntensity, Shake;
        internal static ConfigEntry<float> BodyRate, BodySize, OuterSize;
        internal static ConfigEntry<bool> BodyFlames, OuterFlames;
        internal static ConfigEntry<float> Opacity;
        internal static ConfigEntry<bool> TorchFlames, TorchFlare;
        internal static ConfigEntry<int> TorchRing;
        internal static ConfigEntry<float> TorchScale, TorchTint;
        internal static ConfigEntry<KeyboardShortcut> KeyDark, KeyCycleGold, KeyCycleDark;
        /// <summary>
        /// Entries may be separated by commas, semicolons or spaces, and a leading '#' is ignored
        /// when matching.
        /// </summary>
        internal static ConfigEntry<string> Palette;
        internal static ConfigEntry<float> PulseAmount, PulseSpeed;

        // === sombria ===
        public const string ZColGold = "pga_cgold";   // cor da dourada de cada jogador
        public const string ZColSmoke = "pga_csmoke"; // cor da fumaca da sombria
        public const string ZColRim = "pga_crim";     // cor do contorno da sombria
        internal static ConfigEntry<string> DarkSmokeHex, DarkRimHex;
        internal static ConfigEntry<float> DarkOpacity, DarkSmokeSize, DarkSmokeLife, DarkRimSize, DarkLight;
        internal static ConfigEntry<int> DarkRing;
        internal static ConfigEntry<bool> DarkRim;

        internal static ManualLogSource Log;
        /// <summary>
        /// Reflective handle to the player's input gate. If the lookup returned null, Invoke throws
        /// and Update's catch leaves hotkeys disabled.
        /// </summary>
        private static readonly System.Reflection.MethodInfo TakeInput = AccessTools.Method(typeof(Player), "TakeInput");
        /// <summary>
        /// Template effect created once and shared by both modes. `_seHash` is the lookup key for
        /// the copy on the player.
        /// </summary>
        private static StatusEffect _se;
        private static int _seHash;
        /// <summary>
        /// Update resets this to 0 on death or with no player, without touching the status effect
        /// or the ZDO key.
        /// </summary>
        private int _mode; // 0 off, 1 dourada, 2 sombria (local)

        /// <summary>
        /// Returns a new attributes object on each call, so every admin-only binding gets its own.
        /// </summary>
        internal static ConfigurationManagerAttributes Admin() => new ConfigurationManagerAttributes { IsAdminOnly = true };

        private void Awake()
        {
            Log = Logger;

            // --- Aura Dourada ---
            Key = Config.Bind("Aura", "Tecla", new KeyboardShortcut(KeyCode.H),
                "Tecla que liga/desliga a aura.");
            EitrStart = Config.Bind("Aura", "EitrAoAtivar", 20f, new ConfigDescription(
                "Eitr gasto na hora de ligar.", null, Admin()));
            EitrPerSec = Config.Bind("Aura", "EitrPorSegundo", 4f, new ConfigDescription(
                "Eitr gasto por segundo enquanto est\u00e1 ligada. Acabou o eitr, a aura desliga.", null, Admin()));
            // With the default 50, ApplyStats sets the damage modifier to 1 + 50/100 = 1.5.
            DamageBonus = Config.Bind("Aura", "BonusDano", 50f, new ConfigDescription(
                "Dano extra enquanto a aura est\u00e1 ligada, em % (50 = 1,5x). Vale para todas as armas.", null, Admin()));
            ColorHex = Config.Bind("Visual", "Cor", "FFD21A", "Cor da aura em hexadecimal (RRGGBB).");
            KeyCycleGold = Config.Bind("Cor do Jogador", "TrocarCorDourada", new KeyboardShortcut(KeyCode.H, KeyCode.LeftShift),
                "Troca a cor da aura dourada (percorre a paleta). Cada jogador tem a sua; todos veem a cor de cada um.");
            KeyCycleDark = Config.Bind("Cor do Jogador", "TrocarCorSombria", new KeyboardShortcut(KeyCode.J, KeyCode.LeftShift),
                "Troca a cor do contorno da aura sombria (percorre a paleta).");
            // The default palette has nine colours, which CycleColor walks in order.
            Palette = Config.Bind("Cor do Jogador", "Paleta", "FFD21A,FF8C00,B00000,8A2BE2,9B30FF,00FFFF,1E90FF,32CD32,FFFFFF",
                "Cores dispon\u00edveis no atalho, em hex separado por v\u00edrgula.");
            PulseAmount = Config.Bind("Visual", "PulsoLuz", 0.06f, "Quanto a luz 'respira' (0 = luz fixa, 0.3 = bem pulsante).");
            PulseSpeed = Config.Bind("Visual", "VelocidadePulso", 1.2f, "Velocidade da respira\u00e7\u00e3o da luz (ciclos por segundo).");

            // --- Aura Sombria ---
            KeyDark = Config.Bind("Aura Sombria", "Tecla", new KeyboardShortcut(KeyCode.J),
                "Tecla que liga/desliga a aura sombria (mesmo custo de eitr e b\u00f4nus da dourada).");
            DarkSmokeHex = Config.Bind("Aura Sombria", "CorFumaca", "050508", "Cor da fuma\u00e7a (pode ser preto).");
            DarkOpacity = Config.Bind("Aura Sombria", "OpacidadeFumaca", 0.85f, "Opacidade da fuma\u00e7a (0 = invis\u00edvel, 1 = s\u00f3lida).");
            DarkSmokeSize = Config.Bind("Aura Sombria", "TamanhoFumaca", 0.45f, "Tamanho de cada nuvem de fuma\u00e7a (1 = tamanho original do jogo).");
            DarkSmokeLife = Config.Bind("Aura Sombria", "DuracaoFumaca", 0.45f, "Quanto a fuma\u00e7a dura antes de sumir (1 = original). Menor = aura mais 'colada' no corpo.");
            DarkRing = Config.Bind("Aura Sombria", "QuantidadeAnel", 8, "Nuvens de fuma\u00e7a no anel em volta do corpo (0 = s\u00f3 as do corpo).");
            DarkRim = Config.Bind("Aura Sombria", "Contorno", true, "Mini chamas coloridas por dentro da fuma\u00e7a.");
            DarkRimHex = Config.Bind("Aura Sombria", "CorContorno", "8A2BE2", "Cor das chamas do contorno.");
            DarkRimSize = Config.Bind("Aura Sombria", "TamanhoContorno", 0.35f, "Tamanho das chamas do contorno.");
            DarkLight = Config.Bind("Aura Sombria", "IntensidadeLuz", 0.8f, "For\u00e7a da luz (na cor do contorno). 0 = sem luz.");

            TorchFlames = Config.Bind("Chamas de Tocha", "Ativar", true,
                "Usa o fogo original da tocha do jogo: v\u00e1rias mini chamas presas no corpo e em volta.");
            TorchFlare = Config.Bind("Chamas de Tocha", "ClaraoTocha", false,
                "Mant\u00e9m o clar\u00e3o (flare) da tocha em cada chama. Fica bonito mas PISCA bastante.");
            TorchRing = Config.Bind("Chamas de Tocha", "QuantidadeAnel", 10,
                "Mini chamas no anel em espiral em volta do corpo (0 = s\u00f3 as do corpo).");
            TorchScale = Config.Bind("Chamas de Tocha", "Tamanho", 0.6f, "Tamanho de cada mini chama (1 = tamanho da tocha).");
            TorchTint = Config.Bind("Chamas de Tocha", "Tingimento", 1f,
                "Quanto a chama assume a cor da aura (0 = laranja original, 1 = cor da aura).");
            Opacity = Config.Bind("Visual", "Opacidade", 0.45f, "Opacidade das chamas (0 = invis\u00edvel, 1 = s\u00f3lido).");
            BodyFlames = Config.Bind("Visual", "ChamasNoCorpo", true, "Energia saindo do corpo inteiro (ossos do personagem).");
            BodyRate = Config.Bind("Visual", "DensidadeCorpo", 220f, "Part\u00edculas por segundo saindo do corpo.");
            BodySize = Config.Bind("Visual", "TamanhoChamaCorpo", 0.45f, "Tamanho das chamas do corpo.");
            OuterFlames = Config.Bind("Visual", "LabaredaExterna", true, "Chamas grandes subindo em volta do corpo.");
            Size = Config.Bind("Visual", "Largura", 0.45f, "Raio da labareda externa em volta do corpo (m).");
            OuterSize = Config.Bind("Visual", "TamanhoChamaExterna", 0.8f, "Tamanho das chamas da labareda externa.");
            Height = Config.Bind("Visual", "Altura", 2.4f, "At\u00e9 onde as chamas sobem (m).");
            Rate = Config.Bind("Visual", "Densidade", 90f, "Part\u00edculas por segundo da labareda externa.");
            Speed = Config.Bind("Visual", "Velocidade", 3.5f, "Velocidade com que a energia sobe.");
            LightRange = Config.Bind("Visual", "AlcanceLuz", 7f, "Alcance da luz em volta do personagem (m).");
            LightIntensity = Config.Bind("Visual", "IntensidadeLuz", 2.2f, "For\u00e7a da luz.");
            Shake = Config.Bind("Visual", "TremorAoAtivar", 1.5f, "For\u00e7a do tremor de c\u00e2mera ao ligar (0 = nenhum).");

            // Only a bonus change is re-applied live. The tooltip's eitr figure refreshes only
            // when ApplyStats runs.
            DamageBonus.SettingChanged += (s, e) => ApplyStats();
            ConfigReload.Watch(this, Config, GUID);
        }

        /// <summary>
        /// The effect is built once. If ObjectDB is not ready yet, the icon stays empty and is
        /// never retried, because `_se` is already set.
        /// </summary>
        private static void EnsureSE()
        {
            if (_se != null) return;
            var se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = "SE_JalvalinAuraDourada";
            se.m_name = "Aura Dourada";
            // Applies the damage modifier to attacks with any skill.
            se.m_modifyAttackSkill = Skills.SkillType.All; // "todas" = qualquer skill
            se.m_ttl = 0f;
            var eitr = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("Eitr") : null;
            var ed = eitr != null ? eitr.GetComponent<ItemDrop>() : null;
            // Takes the Eitr item's first icon, and only when its icon list is non-empty.
            if (ed != null && ed.m_itemData.m_shared.m_icons.Length > 0) se.m_icon = ed.m_itemData.m_shared.m_icons[0];
            _se = se;
            // The hash comes from the name assigned above, so the name must be set first.
            _seHash = se.NameHash();
            ApplyStats();
        }

        private static void ApplyStats()
        {
            if (_se == null) return;
            ((SE_Stats)_se).m_damageModifier = 1f + DamageBonus.Value / 100f;
            // The "0.#" format renders 4 as "4" and 2.5 as "2.5".
            _se.m_tooltip = "+" + DamageBonus.Value.ToString("0") + "% de dano. Gasta " + EitrPerSec.Value.ToString("0.#") + " de eitr por segundo.";
            var p = Player.m_localPlayer;
            // Whatever effect the player carries under this hash gets the same modifier and
            // tooltip, so a changed bonus takes effect while the aura is on.
            if (p != null && p.GetSEMan().GetStatusEffect(_seHash) is SE_Stats live)
            {
                live.m_damageModifier = ((SE_Stats)_se).m_damageModifier;
                live.m_tooltip = _se.m_tooltip;
            }
        }

        private void Update()
        {
            var p = Player.m_localPlayer;
            // With no player or a dead one, only the local mode resets. The status effect and the
            // broadcast value stay as they were.
            if (p != null && !p.IsDead())
            {
                // Must run before Toggle, which adds and renames `_se`.
                EnsureSE();
                PublishColors(p);
                bool ok = false;
                // Hotkeys work only when TakeInput returns true. Any exception from the reflective
                // call keeps them disabled.
                try { ok = (bool)TakeInput.Invoke(p, null); } catch { }
                // The else-chain allows one action per frame and checks colour cycling before mode
                // toggles.
                if (ok && KeyCycleGold.Value.IsDown()) CycleColor(p, ColorHex, "Cor da aura dourada");
                else if (ok && KeyCycleDark.Value.IsDown()) CycleColor(p, DarkRimHex, "Cor da aura sombria");
                else
                {
                    // Pressing the active mode's key turns it off. Pressing the other key while on
                    // switches mode: in Toggle, `_mode` is nonzero, so no start cost is charged
                    // and the effect is only renamed.
                    if (ok && Key.Value.IsDown()) Toggle(p, _mode == 1 ? 0 : 1);       // H = dourada
                    else if (ok && KeyDark.Value.IsDown()) Toggle(p, _mode == 2 ? 0 : 2);   // J = sombria
                }
                // custo: so enquanto ligada, em tempo real
                if (_mode != 0)
                {
                    // Example: 4 eitr per second at 60 fps costs about 0.067 per frame.
                    float cost = EitrPerSec.Value * Time.deltaTime;
                    // When the frame's cost can't be paid, Toggle(0) removes the effect and
                    // broadcasts 0.
                    if (!p.HaveEitr(cost)) Toggle(p, 0);
                    else p.UseEitr(cost);
                }
            }
            else if (_mode != 0) _mode = 0;

            // Runs every frame, including with no player or a dead one.
            AuraVisual.UpdateAll();
        }

        // mode: 0 off, 1 dourada, 2 sombria
        private void Toggle(Player p, int mode)
        {
            // The start cost and status effect apply only when going from off to on.
            if (mode != 0 && _mode == 0)
            {
                // Players with no eitr pool get their own message, and nothing changes.
                if (p.GetMaxEitr() <= 0f) { p.Message(MessageHud.MessageType.Center, "Você não tem eitr. Coma algo que dê eitr.", 0, null); return; }
                if (!p.HaveEitr(EitrStart.Value)) { p.Message(MessageHud.MessageType.Center, "Eitr insuficiente para a aura.", 0, null); return; }
                p.UseEitr(EitrStart.Value);
                // The effect goes on before ApplyStats, so the copy found on the player gets the
                // current values.
                p.GetSEMan().AddStatusEffect(_se, true, 0, 0f);
                ApplyStats();
                if (Shake.Value > 0f && GameCamera.instance != null)
                    GameCamera.instance.AddShake(p.transform.position, 10f, Shake.Value, false);
            }
            else if (mode == 0)
            {
                // Removed by hash, which finds the effect whichever mode added it.
                p.GetSEMan().RemoveStatusEffect(_seHash, true);
            }
            // Both failure paths above return earlier, so `_mode` and the ZDO change only on
            // success.
            _mode = mode;
            if (mode != 0)
            {
                string nome = mode == 2 ? "Aura Sombria" : "Aura Dourada";
                // Renames the template and the active effect so the displayed name follows the
                // current mode.
                _se.m_name = nome;
                var ativo = p.GetSEMan().GetStatusEffect(_seHash);
                if (ativo != null) ativo.m_name = nome;
            }
            // broadcast do modo pra todos verem
            var nview = p.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid()) nview.GetZDO().Set(ZAura, mode);
            if (mode != 0) AuraVisual.Burst(p);
        }

        private static void CycleColor(Player p, ConfigEntry<string> entry, string label)
        {
            // Example: "FFD21A; #FF8C00" splits into "FFD21A" and "#FF8C00".
            var paleta = Palette.Value.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // An empty palette leaves the colour unchanged.
            if (paleta.Length == 0) return;
            // A current colour missing from the palette gives -1, so the next pick is the first
            // entry. The last entry wraps back to the first.
            int atual = Array.FindIndex(paleta, c => string.Equals(c.Trim().TrimStart('#'), entry.Value.Trim().TrimStart('#'), StringComparison.OrdinalIgnoreCase));
            string prox = paleta[(atual + 1) % paleta.Length].Trim().TrimStart('#');
            entry.Value = prox;
            p.Message(MessageHud.MessageType.TopLeft, label + ": #" + prox.ToUpperInvariant(), 0, null);
            // Publishes right away instead of waiting for the next frame's call.
            PublishColors(p);
        }

        private static void PublishColors(Player p)
        {
            var nview = p.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;
            var z = nview.GetZDO();
            // Comparing before Set avoids rewriting an unchanged value every frame.
            if (z.GetString(ZColGold, "") != ColorHex.Value) z.Set(ZColGold, ColorHex.Value);
            if (z.GetString(ZColSmoke, "") != DarkSmokeHex.Value) z.Set(ZColSmoke, DarkSmokeHex.Value);
            if (z.GetString(ZColRim, "") != DarkRimHex.Value) z.Set(ZColRim, DarkRimHex.Value);
        }

        internal static Color Hex(string h, Color fallback)
        {
            // "FFD21A" and "#FFD21A" both parse the same. Unparseable text returns the caller's
            // fallback.
            return ColorUtility.TryParseHtmlString("#" + h.TrimStart('#'), out var c) ? c : fallback;
        }

        internal static Color AuraColor()
        {
            // Falls back to a gold of (1, 0.82, 0.1) when the configured hex fails to parse.
            return ColorUtility.TryParseHtmlString("#" + ColorHex.Value.TrimStart('#'), out var c) ? c : new Color(1f, 0.82f, 0.1f);
        }
    }
}
