using BepInEx;
using BepInEx.Configuration;

namespace GoldenAura
{
    internal static class ConfigReload
    {
        private static FileSystemWatcher _watcher;

        // Each save of the file, in place or by a rename, reloads it: changed settings take effect.
        internal static void Watch(BaseUnityPlugin plugin, ConfigFile config, string guid)
        {
            _watcher = new FileSystemWatcher(Paths.ConfigPath, guid + ".cfg") { EnableRaisingEvents = true };
            void Recarregar(object s, FileSystemEventArgs e)
            {
                // A failed reload (a bad value, the file held elsewhere) keeps the old values.
                try { config.Reload(); }
                catch (Exception ex) { Plugin.Log.LogError("Falha ao recarregar a config: " + ex.Message); }
            }
            _watcher.Changed += Recarregar;
            _watcher.Created += Recarregar;
            _watcher.Renamed += Recarregar;
            config.SettingChanged += (s, e) => AuraVisual.VersaoAjustes++; // each change rebuilds the auras
        }
    }
}
