/*
 * Round-trips noise and texture records through SaveLoadSystem's JSON files, and checks the file
 * listings, deletes and a broken file. Each test saves under its own fixed name and deletes that
 * file at the end, so the listing asserts concern only that name. A noise file that is not valid
 * JSON must load as null.
 */
using System.Collections.Generic;
using System.IO;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

public class SaveLoadSystemTests
{
    /// <summary>
    /// Every field gets a non-default value, so a field the save or load drops makes the equality
    /// checks fail. The seed tells filters in one list apart, which lets the list comparison catch
    /// reordering.
    /// </summary>
    static NoiseFilterS Filter(uint seed) => new NoiseFilterS
    {
        ApplicationType = 1, NoiseType = 2, CellReturnType = 1, Jitter = 0.5f, Seed = seed,
        Scale = new float4(1, 2, 3, 4), Offset = new float4(-1, 0.25f, 7, 8), Amplitude = 0.75f,
        Frequency = 3, Octaves = 5, Persistance = 0.4f, Lacunarity = 2.5f, RidgeInvPowNorm = 0b1010, PowAmount = 3
    };

    [Fact]
    public void NoiseContainerRoundTripsAndDeletes()
    {
        // The counts in Data agree with the list lengths: 2 noise filters and 1 DW filter.
        var ndc = new NoiseDataContainer
        {
            Data = new NoiseDataS
            {
                Dimensions = 3, Resolution = new uint3(10, 20, 30), Seed = 9, Scale = new float4(2, 3, 4, 5),
                Offset = new float4(0.5f, -1, 2, 0), NoiseFiltersCount = 2, DWFiltersCount = 1, RidgeInvPowNorm = 5, PowAmount = 2
            },
            NoiseFilters = new List<NoiseFilterS> { Filter(1), Filter(2) },
            DWFilters = new List<NoiseFilterS> { Filter(3) }
        };
        SaveLoadSystem.SaveNoiseData("roundtrip", ndc);
        Assert.Contains("roundtrip", SaveLoadSystem.GetNoiseDataFileNames());

        var loaded = SaveLoadSystem.LoadNoiseData("roundtrip");
        Assert.Equal(ndc.Data, loaded.Data);
        // Each filter list is compared element by element in order.
        Assert.Equal(ndc.NoiseFilters, loaded.NoiseFilters);
        Assert.Equal(ndc.DWFilters, loaded.DWFilters);

        SaveLoadSystem.DeleteNoiseDataFile("roundtrip");
        Assert.DoesNotContain("roundtrip", SaveLoadSystem.GetNoiseDataFileNames());
        // After the delete, loading the same name gives null instead of throwing.
        Assert.Null(SaveLoadSystem.LoadNoiseData("roundtrip"));
    }

    [Fact]
    public void UnreadableNoiseFileLoadsAsNull()
    {
        // Saving first creates the Noises folder and the file. The file is then overwritten at the
        // path the loader reads with text that is not JSON.
        SaveLoadSystem.SaveNoiseData("broken", new NoiseDataContainer());
        string path = Path.Combine(Application.persistentDataPath, "Noises", "broken.json");
        File.WriteAllText(path, "{ not json");
        Assert.Null(SaveLoadSystem.LoadNoiseData("broken"));
        SaveLoadSystem.DeleteNoiseDataFile("broken");
    }

    [Fact]
    public void TextureDataRoundTripsUnderItsName()
    {
        var tds = new TextureDataS
        {
            Name = "sand", NoiseName = "dunes", MultiplyWNoise = 1,
            TextColors = new List<TextureColorStruct>
            {
                new TextureColorStruct { MinValue = 0, GradientTop = 0.2f, Color = new float4(1, 0.5f, 0.25f, 1) },
                new TextureColorStruct { MinValue = 0.6f, GradientTop = 0, Color = new float4(0, 0, 1, 0.5f) }
            }
        };
        // The file is named after tds.Name, so the listing, the load and the delete all use
        // "sand".
        SaveLoadSystem.SaveTextureData(tds);
        Assert.Contains("sand", SaveLoadSystem.GetTextureDataFileNames());

        var loaded = SaveLoadSystem.LoadTextureData("sand");
        // Name, NoiseName and MultiplyWNoise are compared as one tuple, and then the band list is
        // compared element by element.
        Assert.Equal((tds.Name, tds.NoiseName, tds.MultiplyWNoise), (loaded.Name, loaded.NoiseName, loaded.MultiplyWNoise));
        Assert.Equal(tds.TextColors, loaded.TextColors);

        SaveLoadSystem.DeleteTextureDataFile("sand");
        Assert.DoesNotContain("sand", SaveLoadSystem.GetTextureDataFileNames());
    }
}
