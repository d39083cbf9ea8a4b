/*
 * Turns embedded sound resources into Unity AudioClips on first request and caches them by file
 * name, so later calls return the same clip. The bytes are taken as headerless 16-bit
 * little-endian mono PCM at 44100 Hz, so any added file must already be in that form. Clips are
 * flagged so that unloading unused assets does not free them while they are cached.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace GalsaTia
{
    internal static class SoundLibrary
    {
        private const int SampleRate = 44100;
        private static readonly Dictionary<string, AudioClip> cache = new Dictionary<string, AudioClip>();

        internal static AudioClip Get(string file)
        {
            if (cache.TryGetValue(file, out AudioClip clip)) return clip;

            string resourceName = "GalsaTia.Assets." + file;
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // A failed load returns null without caching, so a missing resource is looked up
                // and logged again on every call.
                if (stream == null) { Plugin.Log.LogError("Embedded sound '" + resourceName + "' is missing."); return null; }
                byte[] bytes = new byte[stream.Length];
                int read = 0;
                while (read < bytes.Length)
                {
                    int r = stream.Read(bytes, read, bytes.Length - read);
                    if (r <= 0) break;
                    read += r;
                }
                int sampleCount = read / 2;
                float[] data = new float[sampleCount];
                for (int i = 0; i < sampleCount; i++)
                    data[i] = ((short)(bytes[i * 2] | (bytes[i * 2 + 1] << 8))) / 32768f;

                clip = AudioClip.Create(Path.GetFileNameWithoutExtension(file), sampleCount, 1, SampleRate, false);
                clip.SetData(data, 0);
                clip.hideFlags = HideFlags.DontUnloadUnusedAsset;
            }
            cache[file] = clip;
            return clip;
        }
    }
}
