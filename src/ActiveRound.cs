using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Tracks spawns and deaths per mob name to decide when a round is over.
/// </summary>
public class ActiveRound
{
    public ActiveRound(Round round, float timeStarted)
    {
        this.timeStarted = timeStarted;
        this.round = round;
    }

    private Dictionary<string, int> spawnedMobs = new Dictionary<string, int>();
    private Dictionary<string, int> deadMobs = new Dictionary<string, int>();
    public float timeStarted { get; }

    public Round round { get; }

    /// <summary>
    /// A round whose waves hold no mobs counts as done at once. Otherwise every mob of its waves
    /// must have spawned, and every spawned name needs a matching dead count.
    /// </summary>
    public bool IsCompleted()
    {
        if (round.waves.All(w => w.mobs.Sum(m => m.mobCount) <= 0))
        {
            return true;
        }
        
        return spawnedMobs.Count > 0 && spawnedMobs.Values.Sum(count => count + 1) == round.waves.Sum(w => w.mobs.Sum(m => m.mobCount))
            && spawnedMobs.All(s => deadMobs.TryGetValue(s.Key, out var deadCount) && deadCount == s.Value); 
    }

    /// <summary>
    /// The first sighting stores 0, so counts are one below the true number. Dead counts are kept
    /// the same way, so the comparison in IsCompleted still matches.
    /// </summary>
    public void AddSpawnedMob(string uniqueMobName)
    {
        if (!spawnedMobs.ContainsKey(uniqueMobName))
        {
            spawnedMobs[uniqueMobName] = 0;
        }
        else
        {
            spawnedMobs[uniqueMobName]++;
        }
    }

    public void AddDeadMob(string uniqueMobName)
    {
        if (!deadMobs.ContainsKey(uniqueMobName))
        {
            deadMobs[uniqueMobName] = 0;
        }
        else
        {
            deadMobs[uniqueMobName]++;
        }
    }
}
