using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace GalsaTia;

// Sounds embedded in the DLL, as raw signed-16-bit mono PCM at 44.1 kHz.
internal static class SoundLibrary
{
    private const int SampleRate = 44100;
    private static readonly Dictionary<string, AudioClip> cache = new Dictionary<string, AudioClip>();

    internal static AudioClip Get(string file)
    {
        // Missing resources aren't cached, so every call for one logs the error again and returns
        // null.
        if (cache.TryGetValue(file, out var clip)) return clip;

        string resource = "GalsaTia.Assets." + file;
        using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
        {
            if (s == null)
            {
                Plugin.Log.LogError($"Embedded sound '{resource}' is missing.");
                return null;
            }
            var raw = new byte[s.Length];
            int read = 0;
            // Stream.Read may return fewer bytes than asked for, so reading loops until the end or
            // until no progress is made.
            while (read < raw.Length)
            {
                int n = s.Read(raw, read, raw.Length - read);
                if (n <= 0) break;
                read += n;
            }
            // Each sample is 2 bytes, so a trailing odd byte is dropped.
            var data = new float[read / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = (short)(raw[2 * i] | (raw[2 * i + 1] << 8)) / 32768f;
            clip = AudioClip.Create(Path.GetFileNameWithoutExtension(file), data.Length, 1, SampleRate, false);
            clip.SetData(data, 0);
            clip.hideFlags = HideFlags.HideAndDontSave;
        }
        cache[file] = clip;
        return clip;
    }
}
