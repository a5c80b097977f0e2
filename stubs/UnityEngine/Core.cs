// Stand-in for part of Unity's engine API (Debug, Time, Mathf, Random, Application, Resources), written for this project's callers; not Unity.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.Out.WriteLine(message ?? "Null");
        public static void LogError(object message) => Console.Error.WriteLine(message ?? "Null");
    }

    public static class Time
    {
        static readonly double _startOffset = (DateTime.Now - Process.GetCurrentProcess().StartTime).TotalSeconds;
        static readonly Stopwatch _clock = Stopwatch.StartNew();

        /// <summary>Real seconds since the process started.</summary>
        public static float realtimeSinceStartup => (float)(_startOffset + _clock.Elapsed.TotalSeconds);
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int Max(int a, int b) => a > b ? a : b;

        /// <summary>The sRGB transfer curve, from linear to gamma-encoded.</summary>
        public static float LinearToGammaSpace(float value) =>
            value <= 0.0031308f ? value * 12.92f : 1.055f * MathF.Pow(value, 1f / 2.4f) - 0.055f;
    }

    public static class Random
    {
        /// <summary>A random float between min and max.</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)System.Random.Shared.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Application
    {
        /// <summary>UNITY_PERSISTENT_DATA_PATH when set, else a NoiseTool folder under local application data; created on use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NoiseTool");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        /// <summary>Not in Unity: the host hands in an asset to be found under a Resources path.</summary>
        public static void Add(string path, Object asset) => _assets[path] = asset;

        /// <summary>
        /// The asset at path, or null. Compute shaders are read from Resources/path.compute next to the
        /// program and then kept, so later loads return the same shader, as in Unity.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (_assets.TryGetValue(path, out Object asset)) return asset as T;
            if (typeof(T) != typeof(ComputeShader)) return null;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".compute");
            if (!File.Exists(file)) return null;
            var shader = new ComputeShader(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            _assets[path] = shader;
            return shader as T;
        }
    }
}
