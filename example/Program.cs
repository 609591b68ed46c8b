using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using DranoVia;
using NAudio.Wave;
using UnityEngine;

/// <summary>
/// Does the Unity engine's part for the script: imports a clip, sets the Inspector's fields, calls
/// Start, then Update and OnAudioFilterRead as Unity would, and writes what would be heard to a WAV file.
/// Usage: CLIP.wav OUT.wav SECONDS [field=value ...] [x,y[,z] ...]
/// </summary>
internal static class Program
{
    private const int FramesPerBuffer = 1024;
    private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    private static void Main(string[] args)
    {
        // Import the clip with its own rate and channel count.
        var samples = new List<float>();
        AudioClip clip;
        using (var reader = new WaveFileReader(args[0]))
        {
            ISampleProvider provider = reader.ToSampleProvider();
            var block = new float[4096];
            int read;
            while ((read = provider.Read(block)) > 0)
            {
                samples.AddRange(new ArraySegment<float>(block, 0, read));
            }
            int channels = reader.WaveFormat.Channels;
            clip = AudioClip.Create(args[0], samples.Count / channels, channels, reader.WaveFormat.SampleRate, false);
            clip.SetData(samples.ToArray(), 0);
        }

        new GameObject().AddComponent<Camera>();
        var sound = new GameObject().AddComponent<_3DSoundFor2DGames>();
        sound.audioClip = clip;

        var positions = new List<Vector3>();
        foreach (string arg in args[3..])
        {
            string[] parts = arg.Split('=');
            if (parts.Length == 2)
            {
                FieldInfo field = typeof(_3DSoundFor2DGames).GetField(parts[0], Instance);
                field.SetValue(sound, Convert.ChangeType(parts[1], field.FieldType, CultureInfo.InvariantCulture));
                continue;
            }
            float[] xyz = Array.ConvertAll(arg.Split(','), v => float.Parse(v, CultureInfo.InvariantCulture));
            positions.Add(new Vector3(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0f));
        }

        Call(sound, "Start");
        foreach (string flag in new[] { "audioSourceNull", "invalidClip" })
        {
            Console.WriteLine($"{flag}: {typeof(_3DSoundFor2DGames).GetField(flag, Instance).GetValue(sound)}");
        }

        foreach (Vector3 position in positions)
        {
            var go = new GameObject();
            go.transform.position = position;
            sound.Play3D(go);
        }

        int buffers = (int)Math.Ceiling(double.Parse(args[2], CultureInfo.InvariantCulture) * 44100 / FramesPerBuffer);
        using (var writer = new WaveFileWriter(args[1], WaveFormat.CreateIeeeFloatWaveFormat(44100, 2)))
        {
            for (int i = 0; i < buffers; i++)
            {
                // The AudioSource plays at volume 0, so the engine's own output is silence.
                var data = new float[FramesPerBuffer * 2];
                Call(sound, "Update");
                Call(sound, "OnAudioFilterRead", data, 2);
                writer.WriteSamples(data, 0, data.Length);
            }
        }
    }

    /// <summary>
    /// Calls one of the script's private engine messages, as Unity does.
    /// </summary>
    private static void Call(_3DSoundFor2DGames sound, string message, params object[] args)
    {
        typeof(_3DSoundFor2DGames).GetMethod(message, Instance).Invoke(sound, args);
    }
}
