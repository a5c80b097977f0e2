/*
 * Drives the ComputeNoiseData kernel of the ComputeNoise shader. Each noise update uploads the
 * settings and the regular and DW filter lists, resizes the CPU result array and GPU results
 * buffer when needed, and then passes the unscaled settings to an optional receiver. Both
 * constructors end by running OnNoiseUpdate, so the buffers exist as soon as an instance is built.
 */
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

public class ComputeGPUNoiseDataNaive : ComputeGPUNoiseBase
{
    private ComputeBuffer _dwFilterBuffer;
    public ComputeGPUNoiseDataNaive(NoiseDataContainer ndc, bool optimized = true) : base("ComputeShaders/ComputeNoise", ndc, optimized)
    {
        _kernelIndex = _computeNoiseShader.FindKernel("ComputeNoiseData");
        OnNoiseUpdate(ndc);
    }

    public ComputeGPUNoiseDataNaive(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true) : base("ComputeShaders/ComputeNoise", ndc, ntm, optimized)
    {
        _kernelIndex = _computeNoiseShader.FindKernel("ComputeNoiseData");
        OnNoiseUpdate(ndc);
    }

    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        NoiseDataS nd = ndc.Data;
        // Scale's x, y and z are multiplied by the resolution while w stays as it is; e.g.
        // resolution (256, 128, 1) turns a scale of 0.01 into (2.56, 1.28, 0.01).
        nd.Scale *= new float4(nd.Resolution, 1);
        UpdateNoiseDataBuffer(nd);
        {
            if (_noiseFilterBuffer == null || _noiseFilterBuffer.count != nd.NoiseFiltersCount)
            {
                _noiseFilterBuffer?.Dispose();
                // A ComputeBuffer cannot have zero elements, so an empty filter list still gets
                // one slot and the SetData below is skipped.
                _noiseFilterBuffer = new ComputeBuffer(max(1, (int)nd.NoiseFiltersCount), Marshal.SizeOf(typeof(NoiseFilterS)));
            }

            _computeNoiseShader.SetBuffer(_kernelIndex, "_noiseFilterBuffer", _noiseFilterBuffer);
            if(nd.NoiseFiltersCount > 0)
            {
                _noiseFilterBuffer.SetData(ndc.NoiseFilters);
            }
                
            if (_dwFilterBuffer == null || _dwFilterBuffer.count != nd.DWFiltersCount)
            {
                _dwFilterBuffer?.Dispose();
                _dwFilterBuffer = new ComputeBuffer(max(1, (int)nd.DWFiltersCount), Marshal.SizeOf(typeof(NoiseFilterS)));
                // Unlike the noise filter buffer, this buffer is bound to the kernel only when it
                // is created.
                _computeNoiseShader.SetBuffer(_kernelIndex, "_dwFilterBuffer", _dwFilterBuffer);
            }

            if (nd.DWFiltersCount > 0)
            {
                _dwFilterBuffer.SetData(ndc.DWFilters);
            }
        }
        // UpdateResultsArray compares against the container stored so far, so it has to run before
        // the assignment below replaces it.
        bool resultsArrayUpdated = UpdateResultsArray(ndc);
        _noiseDataContainer = ndc;
        if(ResultsBuffer == null || resultsArrayUpdated)
        {
            UpdateResultsBuffer();
        }

        _noiseReceiver?.OnNoiseUpdate(ndc.Data);
    }

    public override void Dispose()
    {
        base.Dispose();
        _dwFilterBuffer?.Dispose();
        _dwFilterBuffer = null;
    }
}
