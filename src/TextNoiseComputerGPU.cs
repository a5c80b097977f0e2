/*
 * Runs one of four ComputeNoiseText kernels, picked by noise dimension, to fill GPU buffers of
 * float3 colours and normals from noise settings, filters and a list of texture colours.
 * OnNoiseUpdate selects the kernel, uploads the settings and the combined filters, and resizes the
 * result buffers. OnTextureUpdate uploads the colours. Both then call Compute, which dispatches
 * groups of 512. Callers read back with GetResult and GetNormals, or listen to
 * OnBufferChangedCallback when the buffers are replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

public class TextNoiseComputerGPU
{
    protected NoiseDataContainer _noiseDataContainer;
    protected float3[] _colors;
    protected float3[] _normals;

    protected readonly ComputeShader _computeNoiseShader;
    /// <summary>
    /// Maps dimensions 1 to 4 to kernel indices; any other Dimensions value makes the dictionary
    /// lookup in OnNoiseUpdate throw KeyNotFoundException.
    /// </summary>
    private Dictionary<uint, int> _dimToKernelMap;

    protected int _kernelIndex;

    protected ComputeBuffer _noiseDataBuffer;
    protected ComputeBuffer _noiseFilterBuffer;

    protected ComputeBuffer _textureColorsBuffer;

    public ComputeBuffer ColorsBuffer
    {
        get; private set;
    }
    public ComputeBuffer NormalsBuffer
    {
        get;
        private set;
    }

    public event Action<(ComputeBuffer colorsBuffer, ComputeBuffer normalsBuffer)> OnBufferChangedCallback;

    public TextNoiseComputerGPU()
    {
        _computeNoiseShader = Resources.Load<ComputeShader>("ComputeShaders/ComputeNoiseText");
        _dimToKernelMap = new Dictionary<uint, int>
        {
            {1, _computeNoiseShader.FindKernel("ComputeText1D")},
            {2, _computeNoiseShader.FindKernel("ComputeText2D")},
            {3, _computeNoiseShader.FindKernel("ComputeText3D")},
            {4, _computeNoiseShader.FindKernel("ComputeText4D")},
        };
    }

    public void Compute()
    {
        // Nothing is dispatched until both a texture colour buffer and the result buffers exist,
        // so OnTextureUpdate and OnNoiseUpdate must both be called before results appear.
        if(_textureColorsBuffer == null || !_textureColorsBuffer.IsValid() || ColorsBuffer == null)
        {
            return;
        }
 
        // Rounds up to whole groups, e.g. 1000 elements give 2 groups and 1024 threads; _size is
        // set to the element count in UpdateResultsBuffer.
        int numThreadGroups = Mathf.CeilToInt(ColorsBuffer.count / 512f);
        _computeNoiseShader?.Dispatch(_kernelIndex, numThreadGroups, 1, 1);
    }

    public float3[] GetResult()
    {
        // Reuses the array when its length still matches. This needs OnNoiseUpdate to have created
        // ColorsBuffer, otherwise reading count throws.
        if (_colors == null || _colors.Length != ColorsBuffer.count)
            _colors = new float3[ColorsBuffer.count];

        // GetData reads the GPU buffer back to the CPU synchronously.
        ColorsBuffer.GetData(_colors);
        Debug.Log(_colors.Length);
        return _colors;
    }

    public float3[] GetNormals()
    {
        if (_normals == null || _normals.Length != NormalsBuffer.count)
            _normals = new float3[ColorsBuffer.count];

        NormalsBuffer.GetData(_normals);
        return _normals;
    }

    public void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        NoiseDataS nd = ndc.Data;
        nd.Scale *= new float4(nd.Resolution, 1);
        // Compared against the previous container before it is replaced below; it is true on the
        // first call.
        bool dimChanged = _noiseDataContainer == null || ndc.Data.Dimensions != _noiseDataContainer.Data.Dimensions; 
        // Every SetBuffer call after this point targets the newly chosen kernel.
        _kernelIndex = _dimToKernelMap[nd.Dimensions];
        _noiseDataContainer = ndc;
        // The texture colours are bound per kernel, so a new kernel gets them too.
        if (dimChanged && _textureColorsBuffer != null) _computeNoiseShader.SetBuffer(_kernelIndex, "_textureColorsBuffer", _textureColorsBuffer);
        UpdateNoiseDataBuffer(nd);
        // Holds both lists in one buffer, DW filters first: 2 DW and 3 noise filters give 5 slots,
        // DW at 0 to 1 and noise at 2 to 4.
        uint filterCount = ndc.Data.NoiseFiltersCount + ndc.Data.DWFiltersCount;
        if (_noiseFilterBuffer == null || _noiseFilterBuffer.count != filterCount)
        {
            _noiseFilterBuffer?.Dispose();
            _noiseFilterBuffer = new ComputeBuffer(max(1, (int)filterCount), Marshal.SizeOf(typeof(NoiseFilterS)));
        }

        _computeNoiseShader.SetBuffer(_kernelIndex, "_noiseFilterBuffer", _noiseFilterBuffer);
        if (filterCount > 0)
        {
            _noiseFilterBuffer.SetData(ndc.DWFilters.Concat(ndc.NoiseFilters).ToArray());
        }

        // Element count by dimension, e.g. resolution (128, 64, 5) gives 128 in 1D, 8192 in 2D and
        // 40960 from 3D up.
        uint resultSize = nd.Resolution.x;
        if (nd.Dimensions > 1)
            resultSize *= nd.Resolution.y;
        if (nd.Dimensions > 2)
            resultSize *= nd.Resolution.z;
            
        // The buffers are rebuilt on a dimension change even when the size matches, so that the
        // new kernel gets _colors and _normals bound.
        if(ColorsBuffer == null || !ColorsBuffer.IsValid() || (int)resultSize != ColorsBuffer.count || dimChanged)
        {
            UpdateResultsBuffer((int)resultSize);
        }
        Compute();
    }

    protected void UpdateNoiseDataBuffer(NoiseDataS nd)
    {
        // A single-element buffer is created once, then bound to the current kernel and refilled
        // on every call.
        _noiseDataBuffer ??= new ComputeBuffer(1, Marshal.SizeOf(typeof(NoiseDataS)));
        _computeNoiseShader.SetBuffer(_kernelIndex, "_noiseDataBuffer", _noiseDataBuffer);
        _noiseDataBuffer.SetData(new[] { nd });
    }

    /// <summary>
    /// Disposes the old buffers before making new ones with a 12-byte float3 stride, binds them,
    /// sets _size and raises the event, so holders of the old, now disposed buffers can switch.
    /// </summary>
    protected void UpdateResultsBuffer(int count)
    {
        ColorsBuffer?.Dispose();
        NormalsBuffer?.Dispose();
        ColorsBuffer = new ComputeBuffer(count, 3 * sizeof(float));
        NormalsBuffer = new ComputeBuffer(count, 3 * sizeof(float));
        _computeNoiseShader.SetBuffer(_kernelIndex, "_colors", ColorsBuffer);
        _computeNoiseShader.SetBuffer(_kernelIndex, "_normals", NormalsBuffer);
        _computeNoiseShader.SetInt("_size", ColorsBuffer.count);
        OnBufferChangedCallback?.Invoke((ColorsBuffer, NormalsBuffer));
    }

    public void UpdateTextureColorBuffer(int count)
    {
        _textureColorsBuffer?.Dispose();
        // Clamped to one slot because a ComputeBuffer cannot be empty, so _textColCount is 1 even
        // when there are no colours.
        count = max(1, count);
        _textureColorsBuffer = new ComputeBuffer(count, Marshal.SizeOf<TextureColorStruct>());
        _computeNoiseShader.SetBuffer(_kernelIndex, "_textureColorsBuffer", _textureColorsBuffer);
        _computeNoiseShader.SetInt("_textColCount", count);
    }

    public void OnTextureUpdate(TextureDataS tds)
    {
        var colors = tds.TextColors;
        // SetInt sets a value for the whole shader rather than for one kernel, so this value,
        // _size and _textColCount carry across kernel changes.
        _computeNoiseShader.SetInt("multNoise", tds.MultiplyWNoise);
        if(_textureColorsBuffer == null || !_textureColorsBuffer.IsValid() || colors.Count != _textureColorsBuffer.count)
        {
            // The texture buffer is bound to the kernel current at this point; OnNoiseUpdate
            // binds it to each later kernel.
            UpdateTextureColorBuffer(colors.Count);
        }
        // With an empty colour list this uploads nothing into the single slot.
        _textureColorsBuffer.SetData(colors);

        Compute();
    }

    public void Dispose()
    {
        // Each buffer is nulled after disposal, so a second Dispose does nothing and a later
        // Compute returns at its null checks.
        ColorsBuffer?.Dispose();
        ColorsBuffer = null;
        NormalsBuffer?.Dispose();
        NormalsBuffer = null;
        _noiseDataBuffer?.Dispose();
        _noiseDataBuffer = null;
        _noiseFilterBuffer?.Dispose();
        _noiseFilterBuffer = null;
        _textureColorsBuffer?.Dispose();
        _textureColorsBuffer = null;
    }
}
