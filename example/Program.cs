using System;
using System.Linq;
using System.Reflection;
using Mirror;
using SharedUpgrades;

// Plays the game, BepInEx and Unity around the plug-in: loads it, then gives upgrades as the host and
// as a client.
internal static class Program
{
    private static void Main()
    {
        // The game's players come first, so its assembly is loaded before the plug-in's Awake.
        var alice = new PlayerUpgrades { name = "Alice" };
        var bruno = new PlayerUpgrades { name = "Bruno" };
        var carla = new PlayerUpgrades { name = "Carla" };
        var players = new[] { alice, bruno, carla };

        var plugin = new Plugin();
        typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

        Console.WriteLine("-- Host: Alice gets Speed");
        NetworkServer.active = true;
        alice.ServerSetUpgrade(PlayerUpgrade.Speed);
        Print(players);

        Console.WriteLine("-- Client, Carla the local player: Bruno's synced upgrades are Speed and Armor");
        NetworkServer.active = false;
        carla.isLocalPlayer = true;
        bruno.DeserializeSyncVars(new[] { PlayerUpgrade.Speed, PlayerUpgrade.Armor });
        Print(players);
    }

    private static void Print(PlayerUpgrades[] players)
    {
        foreach (var player in players)
        {
            Console.WriteLine($"   {player.name}: {string.Join(", ", Enum.GetValues<PlayerUpgrade>().Where(player.HasUpgrade))}");
        }
    }
}
