using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaTia;

// The blast's reach, counted in rooms.
//
// The level's room volumes (the truck's among them) make a map: two rooms are neighbours
// when their volumes touch or overlap. A room's distance from the bomb is the number of
// steps across that map from the rooms the blast goes off in. The host applies the blast
// with it; every client uses the same map for its own flash.
internal static class NukeBlast
{
    internal const float Margin = 0.3f; // a point this close outside a room's volume is in it

    internal static Dictionary<RoomVolume, List<RoomVolume>> BuildMap()
    {
        var rooms = Object.FindObjectsByType<RoomVolume>(FindObjectsSortMode.None);
        var boxes = rooms.ToDictionary(r => r, Boxes);
        return rooms.ToDictionary(a => a, a => rooms
            .Where(b => b != a && boxes[a].Any(x => boxes[b].Any(y => x.Intersects(y))))
            .ToList());
    }

    private static List<Bounds> Boxes(RoomVolume room) =>
        room.GetComponentsInChildren<Collider>(true).Select(c => c.bounds).ToList();

    // The rooms whose volumes hold the point, allowing margin metres.
    internal static List<RoomVolume> RoomsAt(Vector3 point, float margin) =>
        Object.FindObjectsByType<RoomVolume>(FindObjectsSortMode.None)
            .Where(r => Boxes(r).Any(b => { b.Expand(margin * 2f); return b.Contains(point); }))
            .ToList();

    // The rooms the check says it is in; failing that, the rooms at the position.
    internal static List<RoomVolume> RoomsOf(RoomVolumeCheck check, Vector3 position)
    {
        var rooms = check != null && check.CurrentRooms != null
            ? check.CurrentRooms.Where(r => r != null).ToList()
            : new List<RoomVolume>();
        return rooms.Count > 0 ? rooms : RoomsAt(position, Margin);
    }

    internal static List<RoomVolume> BlastRooms(Vector3 centre) => RoomsAt(centre, Margin);

    // Each room's steps from the given rooms (0 for those), up to maxSteps; rooms further off
    // are left out.
    internal static Dictionary<RoomVolume, int> Distances(Dictionary<RoomVolume, List<RoomVolume>> map,
                                                          List<RoomVolume> from, int maxSteps)
    {
        var dist = new Dictionary<RoomVolume, int>();
        var frontier = from.Where(r => r != null).Distinct().ToList();
        foreach (var r in frontier)
            dist[r] = 0;
        for (int step = 1; step <= maxSteps && frontier.Count > 0; step++)
        {
            var next = new List<RoomVolume>();
            foreach (var r in frontier)
                if (map.TryGetValue(r, out var near))
                    foreach (var n in near.Where(n => !dist.ContainsKey(n)))
                    {
                        dist[n] = step;
                        next.Add(n);
                    }
            frontier = next;
        }
        return dist;
    }

    // The fewest steps to any of the rooms; int.MaxValue when none was reached.
    internal static int StepsTo(Dictionary<RoomVolume, int> dist, List<RoomVolume> rooms)
    {
        int best = int.MaxValue;
        foreach (var r in rooms)
            if (r != null && dist.TryGetValue(r, out int d) && d < best)
                best = d;
        return best;
    }

    // Host alone: players and enemies within KillRooms steps, or within MinKillRadius metres, die,
    // and the valuables there (the bomb aside) are destroyed.
    internal static void HostApply(Nuke nuke, Vector3 centre)
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer())
            return;
        int kill = Settings.NukeKillRooms.Value;
        float radius = Settings.NukeMinKillRadius.Value;
        var map = BuildMap();
        var blastRooms = BlastRooms(centre);
        var dist = Distances(map, blastRooms, kill);
        var reached = new List<string>();
        bool Reached(List<RoomVolume> rooms, Vector3 at) =>
            StepsTo(dist, rooms) <= kill || (radius > 0f && (at - centre).sqrMagnitude <= radius * radius);

        foreach (var player in Object.FindObjectsByType<PlayerAvatar>(FindObjectsSortMode.None))
        {
            var at = player.transform.position;
            if (!Reached(RoomsOf(player.RoomVolumeCheck, at), at))
                continue;
            player.PlayerDeath(-1);
            reached.Add($"player '{player.name}'");
        }

        var enemies = EnemyDirector.instance != null ? EnemyDirector.instance.enemiesSpawned : new List<EnemyParent>();
        foreach (var parent in enemies.Where(p => p != null))
        {
            var health = parent.GetComponentInChildren<EnemyHealth>();
            if (health == null)
                continue;
            var at = health.transform.position;
            if (!Reached(RoomsAt(at, Margin), at))
                continue;
            health.Hurt(int.MaxValue / 2, (at - centre).normalized);
            reached.Add($"enemy '{parent.name}'");
        }

        foreach (var valuable in Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
        {
            var detector = valuable.GetComponentInChildren<PhysGrabObjectImpactDetector>();
            var at = valuable.transform.position;
            if (detector == null || valuable.GetComponentInParent<Nuke>() == nuke || !Reached(RoomsAt(at, Margin), at))
                continue;
            detector.DestroyObject(false, true);
            reached.Add($"valuable '{valuable.name}'");
        }

        if (Settings.NukeDebugLog.Value)
        {
            Plugin.Log.LogInfo("A-Bomb: room map:" + string.Concat(map.Select(kv =>
                $"\n  {kv.Key.name}{(kv.Key.Truck ? " (truck)" : "")}: {(dist.TryGetValue(kv.Key, out int d) ? d + " step(s)" : "out of reach")}; next to {string.Join(", ", kv.Value.Select(n => n.name))}")));
            Plugin.Log.LogInfo($"A-Bomb: the blast ({kill} room(s), {radius:0.#} m) reached {(reached.Count > 0 ? string.Join(", ", reached) : "nothing")}.");
        }
    }
}
