/*
 * Drives the running app's Texture Editor through App.Run command strings. It checks what reaches
 * the editor's struct, the ComputeNoiseText shader's band buffer and ints, the saved JSON and the
 * saved PNGs. Each test opens the editor on a freshly registered noise with a unique name, clears
 * the bands and adds its own, so no test depends on what an earlier one left. Bound reads the band
 * buffer back from the kernel matching the current noise's dimensions, so UI state can be compared
 * with what the GPU side holds.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[Collection("App")]
public class TextureEditorTests
{
    static TextureEditorUI Ed => UIManager.TextureEditorUI;
    static List<TextureColorField> Bands => Ed.TextureColorFields.ItemList;
    static ComputeShader Shader => Resources.Load<ComputeShader>("ComputeShaders/ComputeNoiseText");
    /// <summary>
    /// Eight hex characters of a GUID keep names apart from other tests' names and from files left
    /// in the data folder.
    /// </summary>
    static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// Opens the Texture Editor on a fresh noise (2D unless told) of x by y, picked in the noise
    /// loader; the noise is registered as Start registers a saved one.
    /// </summary>
    static NoiseData Open(int x = 24, int y = 16, uint dimensions = 2)
    {
        // Closing the screens first lets the click path start from a known state.
        App.CloseScreens();
        var ndc = UIManager.DefaultNoiseData.GetNoiseDataStructs();
        ndc.Data.Dimensions = dimensions;
        // Only dimensions and resolution change from the default noise's structs, and z is kept at
        // 1.
        ndc.Data.Resolution = new uint3((uint)x, (uint)y, 1);
        string name = Unique("noise-");
        // Registering under the unique name is what puts this noise in the Load Noise list that
        // the last click picks from.
        var nd = UIManager.Instance.Noises[name] = new NoiseData(ndc, name);
        Assert.DoesNotContain("Exception", App.Run("click Texture Editor", "click Load Noise", "click " + name));
        return nd;
    }

    /// <summary>
    /// Keeps clicking the first ✖ until no band is left.
    /// </summary>
    static void ClearBands()
    {
        while (Bands.Count > 0) App.Run("click ✖");
    }

    static void Add(int times)
    {
        // The command text carries the current band count, so it is rebuilt on each pass.
        for (int i = 0; i < times; i++) App.Run($"click Add -- {Bands.Count}");
    }

    static TextureColorStruct[] Bound()
    {
        // The kernel is ComputeText followed by the current noise's Dimensions and D. The array is
        // sized from the bound buffer's own count.
        var buffer = Shader.GetBuffer(Shader.FindKernel($"ComputeText{UIManager.CurrentNoiseData.Dimensions}D"), "_textureColorsBuffer");
        var data = new TextureColorStruct[buffer.count];
        buffer.GetData(data);
        return data;
    }

    /// <summary>
    /// Rounding to 4 places lets minima such as 0.1 compare exactly with float literals.
    /// </summary>
    static float[] Mins() => Bands.Select(b => (float)Math.Round(b.MinValue, 4)).ToArray();

    /// <summary>Each band's Color Min Value lies between its neighbours' and the first is 0.</summary>
    static void AssertLimits()
    {
        // The limits chain: the first minimum is 0 and the last upper limit is 1. Each band's
        // lower limit is the previous band's minimum, and each band's minimum is the previous
        // band's upper limit.
        Assert.Equal(0, Bands[0].MinValue);
        Assert.Equal(1, Bands[^1].MaxMinValue);
        for (int i = 1; i < Bands.Count; i++)
        {
            Assert.True(Bands[i - 1].MinValue <= Bands[i].MinValue);
            Assert.Equal(Bands[i - 1].MinValue, Bands[i].MinMinValue);
            Assert.Equal(Bands[i].MinValue, Bands[i - 1].MaxMinValue);
        }
    }

    [Fact]
    public void OpensWithItsNoiseAndPreviewAndLoadNoiseSwitchesIt()
    {
        var nd = Open(20, 12);
        Assert.True(UIManager.RightPanel.Contains(Ed));
        Assert.True(UIManager.LeftPanel.Contains(Ed.TexturePreview));
        Assert.Same(nd, UIManager.CurrentNoiseData);
        Assert.Contains(": " + nd.NoiseName + "\"", App.Run("print"));
        Assert.True(Ed.Contains(nd.NoisePreview));
        // _size is x times y, here 20·12 = 240 cells.
        Assert.Equal(20 * 12, Shader.GetInt("_size"));

        var material = Resources.Load<CustomRenderTexture>("Materials/TexturePreviewRT").material;
        // The preview is shown only if hidden, because the button's label flips between Show and
        // Hide.
        string printed = App.Run(Ed.TexturePreview.Visible ? "" : "click Show Texture Preview", "set Show Normals = true");
        Assert.NotNull(Ed.TexturePreview.Q<Image>());
        Assert.Equal(1, material.GetInt("_showNormals"));
        printed += App.Run("set Show Normals = false", "click Hide Texture Preview");
        Assert.Null(Ed.TexturePreview.Q<Image>());
        Assert.Equal(0, material.GetInt("_showNormals"));
        Assert.DoesNotContain("Exception", printed);

        // With the editor closed the preview has no target: toggling shows nothing and stays hidden.
        App.CloseScreens();
        Assert.False(Ed.TexturePreview.Toggle());
        Assert.False(Ed.TexturePreview.Toggle());
    }

    [Fact]
    public void BandEditsReachTheStructAndTheComputer()
    {
        Open();
        ClearBands();
        Add(3);
        // Read before the click, because the Multply click toggles the flag and the expected value
        // is its opposite.
        bool mult = Ed.GetStruct().MultiplyWNoise != 0;
        string name = Unique("tex-");
        string printed = App.Run("set Gradient % at upper value #2 = 0.4", "click Multply with noise", "set Texture Name = " + name);
        // The second band's swatch, a Button with no text, opens its sliders.
        printed += App.Run("click Button #2", "set R = 0.25", "set A = 0.5", "click Save");
        // The picker's g and b are read back, so only the R and A that were set need fixed
        // expected values.
        var picker = Bands[1].Q<ColorPickerElement>();

        var tds = Ed.GetStruct();
        Assert.Equal(name, tds.Name);
        Assert.Equal(mult ? 0 : 1, tds.MultiplyWNoise);
        Assert.Equal(mult ? 0 : 1, Shader.GetInt("multNoise"));
        Assert.Equal(3, Shader.GetInt("_textColCount"));
        Assert.Equal(tds.TextColors, Bound());
        // Three added bands sit 0.1 apart from 0: 0, 0.1 and 0.2.
        Assert.Equal(new[] { 0f, 0.1f, 0.2f }, Mins());
        Assert.Equal(0.4f, Bound()[1].GradientTop, 4);
        Assert.Equal(new float4(0.25f, picker.value.g, picker.value.b, 0.5f), Bound()[1].Color);
        // The colour Save wrote to disk must equal the one bound to the shader.
        Assert.Equal(Bound()[1].Color, SaveLoadSystem.LoadTextureData(name).TextColors[1].Color);
        Assert.DoesNotContain("Exception", printed);
    }

    [Fact]
    public void BandLimitsHoldAfterAddMoveAndDelete()
    {
        Open();
        ClearBands();
        Add(4);
        Assert.Equal(new[] { 0f, 0.1f, 0.2f, 0.3f }, Mins());
        AssertLimits();
        // Band 2 set to 0.9 is held at band 3's 0.2. Band 1 set to 0.05 stays at 0 as the first
        // band, giving 0, 0.2, 0.2, 0.3.
        App.Run("set Color Min Value #2 = 0.9", "set Color Min Value #1 = 0.05");
        Assert.Equal(new[] { 0f, 0.2f, 0.2f, 0.3f }, Mins());
        App.Run("set Color Min Value #4 = 0.8", "click ↓ #1");
        // After each move and delete, AssertLimits requires the chain to be whole again.
        AssertLimits();
        App.Run("click ↑ #4");
        AssertLimits();
        Assert.Equal(new[] { 0f, 0f, 0.2f, 0.2f }, Mins());
        App.Run("click ✖ #1");
        AssertLimits();
        // After the delete the minima are 0, 0.2 and 0.2, so the new band lands 0.1 above the
        // last, at 0.3.
        Add(1);
        Assert.Equal(new[] { 0f, 0.2f, 0.2f, 0.3f }, Mins());
        AssertLimits();
        Assert.Equal(Ed.GetStruct().TextColors, Bound());
    }

    [Fact]
    public void DisabledBandIsLeftOutOfTheTextureData()
    {
        Open();
        ClearBands();
        Add(3);
        // Taken before band 2 is disabled. The struct and the buffer must then hold only bands 1
        // and 3, in order.
        var kept = new[] { Bands[0].GetStruct(), Bands[2].GetStruct() };
        App.Run("set Enabled #2 = false");
        Assert.Equal(kept, Ed.GetStruct().TextColors);
        Assert.Equal(kept, Bound());
        Assert.Equal(2, Shader.GetInt("_textColCount"));
    }

    [Fact]
    public void SaveLoadAndDeleteTextures()
    {
        var nd = Open();
        ClearBands();
        Add(2);
        string name = Unique("tex-");
        App.Run("set Texture Name = " + name, "set Gradient % at upper value #2 = 0.5", "click Save");
        var saved = Ed.GetStruct();
        string file = Path.Combine(Application.persistentDataPath, "Textures", name + ".json");
        Assert.True(File.Exists(file));

        // Each edit made after switching to the default noise must be replaced by the loaded file:
        // the multiply flip, the added band and the rename. Loading also brings back the noise the
        // texture was saved with.
        string printed = App.Run("click Load Noise", "click " + UIManager.DefaultNoiseData.NoiseName,
            "click Multply with noise", "click Add -- 2", "set Texture Name = other", "click Load", "click " + name);
        Assert.Equal(name, Ed.TextureName);
        Assert.Same(nd, UIManager.CurrentNoiseData);
        Assert.Equal(saved.MultiplyWNoise, Ed.GetStruct().MultiplyWNoise);
        Assert.Equal(saved.TextColors, Ed.GetStruct().TextColors);
        Assert.Equal(saved.TextColors, Bound());

        // Delete buttons follow the sorted file names, so the row is the 1-based position of name
        // in that order.
        int row = new SortedSet<string>(SaveLoadSystem.GetTextureDataFileNames()).ToList().IndexOf(name) + 1;
        printed += App.Run("click Load", $"click 🗑️ #{row}");
        Assert.False(File.Exists(file));
        Assert.DoesNotContain($"\"{name}\"", App.Run("print"));
        Assert.DoesNotContain("Exception", printed + App.Run("click Load"));
    }

    [Fact]
    public void TextureSavedWithTheDefaultNoiseLoadsBack()
    {
        var old = Open(23, 17);
        var def = UIManager.DefaultNoiseData;
        // Only the editor's own noise reaches the texture, whichever noise it was opened with.
        def.Resolution = def.Resolution;
        Assert.Equal(23 * 17, Shader.GetInt("_size"));
        string name = Unique("tex-");
        string printed = App.Run("click Load Noise", "click " + def.NoiseName, "set Texture Name = " + name, "click Save",
            "click Load Noise", "click " + old.NoiseName, "click Load", "click " + name);
        Assert.DoesNotContain("Exception", printed);
        Assert.Same(def, UIManager.CurrentNoiseData);
        Assert.Contains($": {def.NoiseName}\"", App.Run("print"));
        // Once loaded, the texture follows the default noise it was saved with. Changing the old
        // noise to 7 by 9 must then leave _size alone.
        int size = def.Resolution.x * def.Resolution.y;
        Assert.Equal(size, Shader.GetInt("_size"));
        old.Resolution = new int4(7, 9, 1, 1);
        Assert.Equal(size, Shader.GetInt("_size"));
    }

    static (int w, int h, byte[] bytes) Png(string name)
    {
        byte[] d = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "Images", name + ".png"));
        var idat = new MemoryStream();
        // Chunks start after the 8-byte PNG signature. Each chunk is a 4-byte big-endian length, a
        // 4-byte type, the data and a 4-byte CRC, hence the step of 12 + n. All IDAT data is
        // joined before inflating.
        for (int i = 8, n; i < d.Length; i += 12 + n)
        {
            n = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(i));
            if (Encoding.ASCII.GetString(d, i + 4, 4) == "IDAT") idat.Write(d, i + 8, n);
        }
        idat.Position = 0;
        var raw = new MemoryStream();
        new ZLibStream(idat, CompressionMode.Decompress).CopyTo(raw);
        // Width and height are the first two IHDR fields, at bytes 16 and 20.
        int w = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(16)), h = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(20));
        // Each inflated row is one filter byte followed by w·3 RGB bytes. Dropping every index
        // divisible by w·3 + 1 removes the filter bytes, so at 24 wide each 73-byte row leaves 72.
        return (w, h, raw.ToArray().Where((_, i) => i % (w * 3 + 1) != 0).ToArray());
    }

    [Fact]
    public void SavePngWritesColoursAndNormalsAtTheNoiseResolution()
    {
        Open(24, 16);
        string name = Unique("png-");
        Assert.DoesNotContain("Exception", App.Run("set Texture Name = " + name, "click Save PNG"));
        var colors = Png(name);
        var normals = Png(name + "_normals");
        Assert.Equal((24, 16), (colors.w, colors.h));
        Assert.Equal((24, 16), (normals.w, normals.h));
        // Zero colours stay 0 in gamma space; zero normals map to 0.5, i.e. 128.
        Assert.All(colors.bytes, b => Assert.Equal(0, b));
        Assert.All(normals.bytes, b => Assert.Equal(128, b));
        // 24·16·3 = 1152 bytes: one RGB triple per cell once the filter bytes are removed.
        Assert.Equal(24 * 16 * 3, normals.bytes.Length);

        // A 1D noise computes one row: its images are x by 1.
        Open(24, 16, 1);
        Assert.DoesNotContain("Exception", App.Run("set Texture Name = " + name + "-1D", "click Save PNG"));
        Assert.Equal((24, 1), (Png(name + "-1D").w, Png(name + "-1D").h));
        Assert.Equal((24, 1), (Png(name + "-1D_normals").w, Png(name + "-1D_normals").h));
    }
}
