// Stand-in for the game's own assembly: the upgrades a player can hold, and the component that keeps
// them. The plug-in finds these types by name only.
using System.Collections.Generic;
using Mirror;

public enum PlayerUpgrade
{
    Speed,
    Armor,
    Damage,
    Jump
}

public class PlayerUpgrades : NetworkBehaviour
{
    private readonly HashSet<PlayerUpgrade> _upgrades = new HashSet<PlayerUpgrade>();

    public void ServerSetUpgrade(PlayerUpgrade upgrade)
    {
        _upgrades.Add(upgrade);
    }

    public bool HasUpgrade(PlayerUpgrade upgrade)
    {
        return _upgrades.Contains(upgrade);
    }

    // The client's command; with no network here the server carries it out at once.
    public void CmdAddUpgrade(PlayerUpgrade upgrade)
    {
        ServerSetUpgrade(upgrade);
    }

    // On a client: takes the upgrades that the server synced for this player.
    public void DeserializeSyncVars(IEnumerable<PlayerUpgrade> synced)
    {
        _upgrades.Clear();
        _upgrades.UnionWith(synced);
    }
}
