/*
 * Makes an upgrade given to one player carry over to the other players, on both the host and the
 * clients. Awake finds the game's upgrade component type and upgrade enum by name, caches their
 * methods in static fields, and attaches two Harmony postfixes. On the host, the setter's postfix
 * copies each new upgrade to the other components. On a client, the deserialization postfix
 * compares the updated player with the local one and requests any upgrades the local one lacks.
 */
using BepInEx;
using HarmonyLib;
using Mirror;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SharedUpgrades
{
    [BepInPlugin("com.ralteria.crashoutcrew.sharedupgrades", "SharedUpgrades", "1.0.2")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set first in Awake so that the type checks and both postfixes can log.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        // Variables compartidas para todos los parches
        internal static Type PlayerUpgradesType;
        internal static Type PlayerUpgradeEnumType;
        internal static MethodInfo ServerSetUpgradeMethod;
        internal static MethodInfo HasUpgradeMethod;
        internal static MethodInfo CmdAddUpgradeMethod;

        /// <summary>
        /// True while the host postfix is copying an upgrade. Its own reflective calls to the
        /// patched setter fire the postfix again, and this flag makes those nested runs return
        /// instead of recursing.
        /// </summary>
        private static bool _isSharing = false;

        private void Awake()
        {
            Log = Logger;

            // Buscar en todos los ensamblados
            Type upgradesType = AccessTools.TypeByName("PlayerUpgrades");
            if (upgradesType == null)
            {
                // If Harmony's lookup fails, each loaded assembly is scanned for this simple name,
                // and the first match is taken. An assembly whose types can't be loaded counts as
                // empty, so the scan continues.
                upgradesType = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => {
                        try { return a.GetTypes(); }
                        catch { return Type.EmptyTypes; }
                    })
                    .FirstOrDefault(t => t.Name == "PlayerUpgrades");
            }
            PlayerUpgradesType = upgradesType;

            Type upgradeEnumType = AccessTools.TypeByName("PlayerUpgrade");
            if (upgradeEnumType == null)
            {
                upgradeEnumType = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => {
                        try { return a.GetTypes(); }
                        catch { return Type.EmptyTypes; }
                    })
                    .FirstOrDefault(t => t.Name == "PlayerUpgrade");
            }
            PlayerUpgradeEnumType = upgradeEnumType;

            // Without both types nothing is patched and the cached methods stay null.
            if (PlayerUpgradesType == null || PlayerUpgradeEnumType == null)
            {
                Log.LogError("No se encontraron las clases PlayerUpgrades o PlayerUpgrade.");
                return;
            }

            // Identificar métodos del juego
            ServerSetUpgradeMethod = AccessTools.Method(PlayerUpgradesType, "ServerSetUpgrade");
            HasUpgradeMethod = AccessTools.Method(PlayerUpgradesType, "HasUpgrade");
            CmdAddUpgradeMethod = AccessTools.Method(PlayerUpgradesType, "CmdAddUpgrade");

            // Aplicar parches
            if (ServerSetUpgradeMethod != null)
            {
                var serverPostfix = AccessTools.Method(typeof(Plugin), nameof(ServerSetUpgrade_Postfix));
                _harmony.Patch(ServerSetUpgradeMethod, postfix: new HarmonyMethod(serverPostfix));
            }

            // Mirror runs this when a player's synced fields are read, which triggers the
            // client-side check.
            var deserializeMethod = AccessTools.Method(PlayerUpgradesType, "DeserializeSyncVars");
            if (deserializeMethod != null)
            {
                var clientPostfix = AccessTools.Method(typeof(Plugin), nameof(DeserializeSyncVars_Postfix));
                _harmony.Patch(deserializeMethod, postfix: new HarmonyMethod(clientPostfix));
            }

            Log.LogInfo("Mod SharedUpgrades cargado correctamente.");
        }

        // Sincronización en el host (servidor)
        public static void ServerSetUpgrade_Postfix(UnityEngine.Object __instance, object[] __args)
        {
            // Returns on clients, during the nested calls below, or when there is no first
            // argument to use as the upgrade.
            if (!NetworkServer.active || _isSharing || __args == null || __args.Length == 0) return;

            object upgrade = __args[0];
            try
            {
                _isSharing = true;
                var allPlayersUpgrades = UnityEngine.Object.FindObjectsOfType(PlayerUpgradesType);

                foreach (var otherPlayerUpgrades in allPlayersUpgrades)
                {
                    // Skips the player who just got the upgrade.
                    if (otherPlayerUpgrades == null || otherPlayerUpgrades == __instance) continue;

                    // Only players who lack the upgrade get the setter call. For example, if A
                    // buys it and B already owns it, only C is set.
                    bool alreadyHas = (bool)HasUpgradeMethod.Invoke(otherPlayerUpgrades, new object[] { upgrade });
                    if (!alreadyHas)
                    {
                        Log.LogInfo($"[Host] Compartiendo mejora '{upgrade}' con {otherPlayerUpgrades.name}");
                        ServerSetUpgradeMethod.Invoke(otherPlayerUpgrades, new object[] { upgrade });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError($"Error al compartir mejora en el servidor: {ex}");
            }
            finally
            {
                // Reset in finally, so an exception in the loop can't leave sharing disabled for
                // every later upgrade.
                _isSharing = false;
            }
        }

        // Sincronización inversa en el cliente
        public static void DeserializeSyncVars_Postfix(UnityEngine.Object __instance)
        {
            // The host is handled by the server postfix, so this runs only on clients that are not
            // the server.
            if (NetworkServer.active || CmdAddUpgradeMethod == null) return;

            try
            {
                var allPlayersUpgrades = UnityEngine.Object.FindObjectsOfType(PlayerUpgradesType);
                UnityEngine.Object localUpgrades = null;

                foreach (var obj in allPlayersUpgrades)
                {
                    // The first component that is the local player or owned by this client counts
                    // as the local one.
                    if (obj is NetworkBehaviour nb && (nb.isLocalPlayer || nb.isOwned))
                    {
                        localUpgrades = obj;
                        break;
                    }
                }

                // There is nothing to copy when no local component exists or the update is for the
                // local player.
                if (localUpgrades == null || localUpgrades == __instance) return;

                // For example, if the other player has A and C and the local player has only A,
                // only C is requested.
                foreach (object upgrade in Enum.GetValues(PlayerUpgradeEnumType))
                {
                    bool playerHas = (bool)HasUpgradeMethod.Invoke(__instance, new object[] { upgrade });
                    bool localHas = (bool)HasUpgradeMethod.Invoke(localUpgrades, new object[] { upgrade });

                    if (playerHas && !localHas)
                    {
                        Log.LogInfo($"[Cliente] Sincronizando mejora '{upgrade}' comprada por otro jugador.");
                        CmdAddUpgradeMethod.Invoke(localUpgrades, new object[] { upgrade });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError($"Error al sincronizar mejora en el cliente: {ex}");
            }
        }

        /// <summary>
        /// Field initializers run before Awake, so the instance is ready when patches are applied.
        /// </summary>
        private readonly Harmony _harmony = new Harmony("com.ralteria.crashoutcrew.sharedupgrades");
    }
}
