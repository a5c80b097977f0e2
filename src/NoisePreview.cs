/*
 * Shows a GPU-drawn noise image in a panel that can be opened and closed. The constructor loads a
 * custom render texture from Resources, shows it in an Image and keeps its material. OnNoiseUpdate
 * copies the noise settings and filter arrays into compute buffers bound to that material,
 * releasing the previous buffers first. Show and Hide add or remove the image, and Target moves
 * the whole element to a new parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine.Rendering;
using UnityEngine.UIElements;
using UnityEngine;
using System.Runtime.InteropServices;

[UxmlElement]
public partial class NoisePreview : VisualElement, IToggleable, IDisposable
{
    VisualElement _target;

    Image _noiseImage;
    Material _material;

    ComputeBuffer _noiseDataBuffer;
    ComputeBuffer _noiseFilterBuffer;
    ComputeBuffer _dwFilterBuffer;

    Button _toggleBtn;

    public bool Visible { get; set; }
    public VisualElement Target 
    {
        get => _target;
        set
        {
            // Detach from the old parent before attaching, so the element has only one parent.
            if (_target != null && _target.Contains(this))
            {
                _target.Remove(this);
            }

            _target = value;

            if (_target != null)
            {
                _target.Add(this);
            }    
        }
    }

    public NoisePreview()
    {

        AddToClassList("noise-preview-window");

        _noiseImage = new Image();
        _noiseImage.AddToClassList("grow");

        _toggleBtn = new Button(() => Toggle()) { text = "Show Noise Preview"};
        _toggleBtn.AddToClassList("preview-toggle");

        Add(_toggleBtn);

        CustomRenderTexture renderTexture = Resources.Load<CustomRenderTexture>("Materials/NoisePreviewRT");

        if (renderTexture == null) 
        {
            Debug.LogError("Could not find a RenderTexture named 'NoisePreviewRT' in Resources!");
            // Returning here leaves the image empty and _material null.
            return; 
        }

        _noiseImage.image = renderTexture;

        _material = renderTexture.material;
    }


    public void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        NoiseDataS data = ndc.Data;
        // Each scale component is multiplied by the resolution, with w multiplied by 1. For
        // example, resolution (256,256,1) and scale (2,2,2,2) give (512,512,2,2).
        data.Scale *= new float4(data.Resolution, 1f);

        // Every update rebuilds all three buffers, so the old GPU buffers are released first.
        Dispose();

        // A single element whose stride is the marshaled size of the struct.
        _noiseDataBuffer = new(1, Marshal.SizeOf(typeof(NoiseDataS)));
        _noiseDataBuffer.SetData(new[] { data });
        _material.SetBuffer("_noiseDataBuffer", _noiseDataBuffer);

        // A buffer is only created when there is at least one filter, sized by the count stored in
        // the data.
        if (data.NoiseFiltersCount > 0)
        {
            _noiseFilterBuffer = new((int)data.NoiseFiltersCount, Marshal.SizeOf(typeof(NoiseFilterS)));
            _noiseFilterBuffer.SetData(ndc.NoiseFilters);
            _material.SetBuffer("_noiseFilterBuffer", _noiseFilterBuffer);
        }

        if (data.DWFiltersCount > 0)
        {
            // The DW filters use the NoiseFilterS stride as well.
            _dwFilterBuffer = new((int)data.DWFiltersCount, Marshal.SizeOf(typeof(NoiseFilterS)));
            _dwFilterBuffer.SetData(ndc.DWFilters); 
            _material.SetBuffer("_dwFilterBuffer", _dwFilterBuffer);
        }
    }

    /// <summary>
    /// Each field is nulled after release, so calling this again or before any update does nothing.
    /// </summary>
    public void Dispose()
    {
        _noiseDataBuffer?.Dispose();
        _noiseDataBuffer = null;

        _noiseFilterBuffer?.Dispose();
        _noiseFilterBuffer = null;

        _dwFilterBuffer?.Dispose();
        _dwFilterBuffer = null;
    }

    private void OnDisable()
    {
        Dispose();
    }

    private void OnDestroy()
    {
        Dispose();
    }

    public void Show()
    {
        Visible = true;

        _toggleBtn.text = "Close Noise Preview";
        // Index 0 places the image above the toggle button.
        Insert(0, _noiseImage);
    }

    public void Hide()
    {
        Visible = false;

        _toggleBtn.text = "Show Noise Preview";

        if (Contains(_noiseImage))
            Remove(_noiseImage);
    }

    /// <summary>
    /// Show and Hide set Visible again, so the flip above only chooses which one runs.
    /// </summary>
    public bool Toggle()
    {
        Visible = !Visible;


        if (Visible)
            Show();
        else
            Hide();

        return Visible;
    }
}
