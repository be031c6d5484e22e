using UnityEngine;
using static GoldenAura.Plugin;
using Object = UnityEngine.Object;

namespace GoldenAura
{
    internal static class AuraVisual
    {
        // Each player's aura, and what it was built from.
        private static readonly Dictionary<Player, (GameObject go, string chave)> _auras = new();
        internal static int VersaoAjustes;

        internal static void UpdateAll()
        {
            foreach (var p in Player.GetAllPlayers()) Sync(p); // a player who is gone takes his aura along
        }

        // A burst from each emitter of the aura just turned on.
        internal static void Burst(Player p)
        {
            var aura = Sync(p);
            if (aura != null)
                foreach (Transform t in aura.transform) t.GetComponent<ParticleSystem>().Emit(30);
        }

        // Keeps on the player the aura his ZDO asks for; a change of mode, color or setting rebuilds it.
        private static GameObject Sync(Player p)
        {
            var nview = p.GetComponent<ZNetView>();
            var z = nview != null && nview.IsValid() ? nview.GetZDO() : null;
            int mode = z != null ? z.GetInt(ZAura, 0) : 0;
            string Cor(string chave) => z != null ? z.GetString(chave, "") : "";
            string feita = $"{VersaoAjustes}|{mode}|{Cor(ZColGold)}{Cor(ZColSmoke)}{Cor(ZColRim)}";
            _auras.TryGetValue(p, out var a);
            if (a.chave != feita)
            {
                if (a.go != null) Object.Destroy(a.go);
                // A missing or bad color falls back to the settings' color.
                _auras[p] = a = (mode == 0 ? null : Build(p, mode, Hex(Cor(ZColGold), AuraColor()),
                    Hex(Cor(ZColSmoke), Hex(DarkSmokeHex.Value, default)), Hex(Cor(ZColRim), Hex(DarkRimHex.Value, default))), feita);
            }
            if (mode == 1)
                a.go.GetComponent<Light>().intensity = LightIntensity.Value
                    * (1f + PulseAmount.Value * MathF.Sin(2f * MathF.PI * PulseSpeed.Value * Time.time));
            return a.go;
        }

        private static GameObject Build(Player p, int mode, Color gold, Color smoke, Color rim)
        {
            var aura = new GameObject(mode == 1 ? "AuraDourada" : "AuraSombria");
            aura.transform.SetParent(p.transform);
            if (mode == 1 || DarkLight.Value > 0f)
            {
                var luz = aura.AddComponent<Light>();
                luz.color = mode == 1 ? gold : rim;
                luz.range = LightRange.Value;
                luz.intensity = DarkLight.Value; // the golden one's is set each frame
            }
            if (mode == 1)
            {
                gold.a = Opacity.Value;
                if (BodyFlames.Value) Emissor(aura, "ChamasNoCorpo", gold, BodySize.Value, 1f, BodyRate.Value, 0f);
                // Rising at Velocidade, a flame lives just long enough to reach Altura.
                if (OuterFlames.Value) Emissor(aura, "LabaredaExterna", gold, OuterSize.Value, Height.Value / Speed.Value, Rate.Value, Size.Value);
                foreach (var parte in TorchFlare.Value ? new[] { "flames", "flare" } : new[] { "flames" })
                    if (TorchFlames.Value) Copias(aura, parte, TorchRing.Value, gold, TorchTint.Value, TorchScale.Value, 1f);
            }
            else
            {
                smoke.a = DarkOpacity.Value;
                Copias(aura, "smoke", DarkRing.Value, smoke, 1f, DarkSmokeSize.Value, DarkSmokeLife.Value);
                if (DarkRim.Value) Copias(aura, "flames", DarkRing.Value, rim, 1f, DarkRimSize.Value, 1f); // inside the smoke
            }
            return aura;
        }

        private static void Emissor(GameObject aura, string nome, Color cor, float tamanho, float vida, float taxa, float raio)
        {
            var ps = new GameObject(nome).AddComponent<ParticleSystem>();
            ps.transform.SetParent(aura.transform);
            var (main, emission, shape) = (ps.main, ps.emission, ps.shape);
            (main.startColor, main.startSize, main.startLifetime, main.startSpeed) = (cor, tamanho, vida, Speed.Value);
            (emission.rateOverTime, shape.radius) = (taxa, raio);
        }

        // Copies of a part of the game's torch fire, if there is a torch: three on the body and
        // `anel` in a rising spiral. The torch's color goes towards `cor` by `tinge`.
        private static void Copias(GameObject aura, string parte, int anel, Color cor, float tinge, float tamanho, float vida)
        {
            var torch = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("Torch") : null;
            var fogo = torch != null ? torch.transform.Find(parte) : null;
            for (int i = 0; fogo != null && i < 3 + anel; i++)
            {
                var copia = Object.Instantiate(fogo.gameObject, aura.transform);
                float ang = 2f * MathF.PI * (i - 3) / anel;
                copia.transform.localPosition = i < 3 ? new Vector3(0f, 0.5f + 0.5f * i, 0f)
                    : new Vector3(0.6f * MathF.Cos(ang), 0.2f + 1.6f * (i - 3) / anel, 0.6f * MathF.Sin(ang));
                var main = copia.GetComponent<ParticleSystem>().main;
                var c = Color.Lerp(main.startColor.color, cor, tinge);
                c.a = cor.a;
                (main.startColor, main.startSize, main.startLifetime) = (c, main.startSize.constant * tamanho, main.startLifetime.constant * vida);
            }
        }
    }
}
