/*
 * Tests load the plug-in once by invoking its non-public Awake through reflection, then each test
 * builds players, sets NetworkServer.active to play host or client, and calls ServerSetUpgrade or
 * DeserializeSyncVars. Each test then checks which upgrades every player holds, and sometimes the
 * console text the plug-in logged. xUnit makes a new instance per test, so each test gets its own
 * player list and log writer, and Dispose restores the console and destroys that test's players.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Mirror;
using Xunit;

namespace SharedUpgrades.Tests
{
    // One class, so that its tests run one after another: the patches, NetworkServer.active and the
    // live objects are shared by the whole process.
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Every player this test created, so Dispose can destroy them all afterwards.
        /// </summary>
        private readonly List<PlayerUpgrades> _players = new List<PlayerUpgrades>();
        private readonly StringWriter _log = new StringWriter();
        /// <summary>
        /// The console writer from before this test, put back in Dispose.
        /// </summary>
        private readonly TextWriter _console = Console.Out;

        /// <summary>
        /// Runs once, before the first test instance, so Awake and its patches are applied a single
        /// time for all tests.
        /// </summary>
        static PluginTests()
        {
            // The game's assembly is loaded first, then the plug-in, as BepInEx and Unity do it.
            _ = typeof(PlayerUpgrades).Assembly;
            typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Plugin(), null);
        }

        public PluginTests()
        {
            // The stub logger writes with Console.WriteLine, so redirecting the console lets tests
            // search the plug-in's messages.
            Console.SetOut(_log);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            // Removes each player from the stub's live-object list, which FindObjectsOfType reads,
            // so later tests see only their own players.
            _players.ForEach(UnityEngine.Object.Destroy);
        }

        private PlayerUpgrades Player(string name, params PlayerUpgrade[] held)
        {
            var player = new PlayerUpgrades { name = name };
            // Held upgrades go through the patched ServerSetUpgrade, so tests create players while
            // NetworkServer.active is false.
            held.ToList().ForEach(player.ServerSetUpgrade);
            _players.Add(player);
            return player;
        }

        [Fact]
        public void AwakePatchesServerSetUpgradeAndDeserializeSyncVars()
        {
            foreach (var name in new[] { "ServerSetUpgrade", "DeserializeSyncVars" })
            {
                var patches = Harmony.GetPatchInfo(typeof(PlayerUpgrades).GetMethod(name));
                // Each of the two methods must carry a postfix whose Harmony owner id is the
                // plug-in's.
                Assert.Contains(patches.Postfixes, p => p.owner == "com.ralteria.crashoutcrew.sharedupgrades");
            }
        }

        [Fact]
        public void HostSharesAnUpgradeWithEveryPlayerWhoLacksIt()
        {
            // Built as a client, so Carla's Armor is not shared while the players are set up.
            NetworkServer.active = false;
            var buyer = Player("Alice");
            Player("Bruno");
            Player("Carla", PlayerUpgrade.Armor);
            NetworkServer.active = true;

            // Alice buys Armor, Bruno lacks it and gets it with a log line, and Carla already
            // holds it, so no line names her.
            buyer.ServerSetUpgrade(PlayerUpgrade.Armor);

            Assert.All(_players, p => Assert.True(p.HasUpgrade(PlayerUpgrade.Armor)));
            Assert.Contains("Compartiendo mejora 'Armor' con Bruno", _log.ToString());
            Assert.DoesNotContain("con Carla", _log.ToString());
        }

        [Fact]
        public void ClientDoesNotShareWhatTheServerSets()
        {
            NetworkServer.active = false;
            var buyer = Player("Alice");
            var other = Player("Bruno");

            buyer.ServerSetUpgrade(PlayerUpgrade.Jump);

            Assert.False(other.HasUpgrade(PlayerUpgrade.Jump));
        }

        [Fact]
        public void ClientAsksForWhatAnotherPlayerHoldsAndTheLocalOneLacks()
        {
            NetworkServer.active = false;
            var local = Player("Alice", PlayerUpgrade.Speed);
            local.isLocalPlayer = true;
            var other = Player("Bruno");

            // Alice already holds Speed and lacks Damage, so she should end up with both.
            other.DeserializeSyncVars(new[] { PlayerUpgrade.Speed, PlayerUpgrade.Damage });

            Assert.True(local.HasUpgrade(PlayerUpgrade.Speed));
            Assert.True(local.HasUpgrade(PlayerUpgrade.Damage));
        }

        [Fact]
        public void HostDoesNotCopyWhatIsDeserialized()
        {
            NetworkServer.active = true;
            var local = Player("Alice");
            local.isLocalPlayer = true;
            var other = Player("Bruno");

            // On the host, a deserialized upgrade must not be copied to the local player.
            other.DeserializeSyncVars(new[] { PlayerUpgrade.Damage });

            Assert.False(local.HasUpgrade(PlayerUpgrade.Damage));
        }
    }
}
