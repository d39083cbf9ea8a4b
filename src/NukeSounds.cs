using UnityEngine;
using Photon.Pun;

namespace GalsaTia;

// The bomb's sounds: a looping alarm for the whole fuse, and the explosion — both in the
// game's own sound style (Sound.Play, 3D at the bomb's position).
internal static class NukeSounds
{
    // Built on a game Sound template: its group output (on the game's SFX mixer) and
    // 3D settings are the only reliable ones.
    private static Sound alarm, explosion;
    private static float alarmSeconds = -1f;

    private static Sound Make(AudioClip clip, float volume)
    {
        var template = NukeFx.SoundTemplate();
        if (clip == null || template == null) return null;
        var s = new Sound();
        Sound.CopySound(template, s);
        s.Sounds = new[] { clip };
        s.Volume = volume; s.VolumeRandom = 0f;
        s.Pitch = 1f; s.PitchRandom = 0f;
        return s;
    }

    /// The fuse's alarm as one continuous clip: the embedded loop cycle repeated up to
    /// the fuse's length. Cached.
    private static Sound Alarm(float seconds)
    {
        // The clip is rebuilt only when the fuse length changes, so a changed FuseSeconds gets a
        // clip of matching length.
        if (alarm != null && Mathf.Approximately(alarmSeconds, seconds)) return alarm;
        var cycle = SoundLibrary.Get("nuke_alarm_loop.pcm");
        if (cycle == null) return null;
        var data = new float[cycle.samples];
        cycle.GetData(data, 0);
        // At least one full cycle; for example, a 10 s fuse at 44100 Hz gives 441000 samples, with
        // the cycle wrapped by the modulo.
        int n = Mathf.Max(data.Length, Mathf.RoundToInt(seconds * cycle.frequency));
        var loop = new float[n];
        for (int i = 0; i < n; i++) loop[i] = data[i % data.Length];
        // Mono at the cycle's own sample rate, so the pitch matches the embedded loop.
        var clip = AudioClip.Create("A-Bomb Alarm", n, 1, cycle.frequency, false);
        clip.SetData(loop, 0);
        clip.hideFlags = HideFlags.HideAndDontSave;
        alarm = Make(clip, 0.7f);
        alarmSeconds = seconds;
        return alarm;
    }

    /// Starts as the bomb is armed; returns the source, so the caller can stop it.
    internal static AudioSource PlayAlarm(Transform bomb, float fuseSeconds)
    {
        // Sound failures are logged and swallowed, so a missing or broken clip never stops the
        // bomb from arming; in that case null is returned.
        try { return Alarm(fuseSeconds)?.Play(bomb, 1f, 1.5f, 1f, 1f); }
        catch (System.Exception e) { Plugin.Log.LogWarning($"A-Bomb: alarm sound failed: {e}"); return null; }
    }

    /// The boom, at the blast's centre.
    internal static void PlayExplosion(Vector3 centre)
    {
        try
        {
            // The explosion Sound is built lazily and cached; if the clip is missing it stays null
            // and each call tries again.
            if (explosion == null) explosion = Make(SoundLibrary.Get("nuke_explosion.pcm"), 1f);
            explosion?.Play(centre, 1f, 4f, 1f, 1f); // heard from far off, not just next door
        }
        catch (System.Exception e) { Plugin.Log.LogWarning($"A-Bomb: explosion sound failed: {e}"); }
    }
}
