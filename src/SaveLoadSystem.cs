using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// Keeps noises, textures, benchmarks and images as files, one folder each under
/// Application.persistentDataPath.
/// </summary>
public static class SaveLoadSystem
{
    /// <summary>
    /// Vectors are saved as their components only; their swizzle properties would repeat them.
    /// </summary>
    class VectorFieldsResolver : DefaultContractResolver
    {
        /// <summary>
        /// Only types in Unity.Mathematics are narrowed to public fields, so a float3 is written as
        /// x, y and z alone.
        /// </summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
            objectType.Namespace == "Unity.Mathematics"
                ? objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList()
                : base.GetSerializableMembers(objectType);
    }

    /// <summary>
    /// Save and load share these settings, so files are read back with the same contract.
    /// </summary>
    static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
    {
        ContractResolver = new VectorFieldsResolver(),
        Formatting = Formatting.Indented
    };

    static string Folder(string name)
    {
        string path = Path.Combine(Application.persistentDataPath, name);
        // Made on every call, so saving or listing works before the folder exists; an existing
        // folder is left as is.
        Directory.CreateDirectory(path);
        return path;
    }

    static string NoisePath(string name) => Path.Combine(Folder("Noises"), name + ".json");
    static string TexturePath(string name) => Path.Combine(Folder("Textures"), name + ".json");

    /// <summary>
    /// Names come back without .json, the form the load and delete methods take.
    /// </summary>
    static string[] FileNames(string folder) =>
        Directory.GetFiles(Folder(folder), "*.json").Select(Path.GetFileNameWithoutExtension).ToArray();

    public static void SaveNoiseData(string name, NoiseDataContainer ndc) =>
        File.WriteAllText(NoisePath(name), JsonConvert.SerializeObject(ndc, _settings));

    /// <summary>
    /// Returns null when the file is missing or cannot be read as a noise.
    /// </summary>
    public static NoiseDataContainer LoadNoiseData(string name)
    {
        try
        {
            return JsonConvert.DeserializeObject<NoiseDataContainer>(File.ReadAllText(NoisePath(name)), _settings);
        }
        catch (Exception e) when (e is IOException || e is JsonException)
        {
            Debug.LogWarning($"Could not load noise {name}: {e.Message}");
            return null;
        }
    }

    public static string[] GetNoiseDataFileNames() => FileNames("Noises");

    /// <summary>
    /// File.Delete does nothing when the file is missing.
    /// </summary>
    public static void DeleteNoiseDataFile(string name) => File.Delete(NoisePath(name));

    public static void SaveTextureData(TextureDataS textureData) =>
        File.WriteAllText(TexturePath(textureData.Name), JsonConvert.SerializeObject(textureData, _settings));

    /// <summary>
    /// Unlike LoadNoiseData, a missing or unreadable file throws here.
    /// </summary>
    public static TextureDataS LoadTextureData(string name) =>
        JsonConvert.DeserializeObject<TextureDataS>(File.ReadAllText(TexturePath(name)), _settings);

    public static string[] GetTextureDataFileNames() => FileNames("Textures");

    public static void DeleteTextureDataFile(string name) => File.Delete(TexturePath(name));

    public static void SaveTexture(string name, Texture2D texture) =>
        File.WriteAllBytes(Path.Combine(Folder("Images"), name + ".png"), texture.EncodeToPNG());

    /// <summary>
    /// The file name is used as given; no extension is added.
    /// </summary>
    public static void SaveBenchmark(string fileName, Dictionary<string, Dictionary<string, Dictionary<string, float>>> results) =>
        File.WriteAllText(Path.Combine(Folder("Benchmarks"), fileName), JsonConvert.SerializeObject(results, _settings));
}
