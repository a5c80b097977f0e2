/*
 * Shows a texture whose colors and normals come from a TextNoiseComputerGPU, drawn through the
 * material of a custom render texture. Init creates the computer and subscribes SetResultBuffer,
 * so each buffer pair the computer reports is bound to the material as colors and normals.
 * OnNoiseUpdate sends the resolution to the material, then hands the noise to the computer and
 * runs Compute. OnTextureUpdate only forwards the texture data. Show hides the current noise data,
 * so this preview and the noise panel are not open together.
 */
using System;
using Unity.Mathematics;
using UnityEngine.UIElements;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using Unity.Burst.CompilerServices;

using static TextNoiseComputerGPU;

[UxmlElement]
public partial class TexturePreview : VisualElement, IToggleable, IDisposable
{
    VisualElement _target;

    Material _material;
    Image _textImage;
    TextNoiseComputerGPU _noiseComputer;

    Button _toggleBtn;
    Toggle _showNormals;


    public bool Visible { get; set; }
    public VisualElement Target 
    { 
        get => _target;
        set
        {
            if( _target != null && _target.Contains(this))
            {
                _target.Remove(this);
            }

            _target = value;

            if( _target != null )
            {
                _target.Add(this);
            }
        }
    }

    #region Init
    public TexturePreview() 
    {
        Init();
    }

    /// <summary>
    /// Init must run first, because both updates use _material and _noiseComputer.
    /// </summary>
    public TexturePreview(NoiseDataContainer ndc, TextureDataS tds)
    {
        Init();

        OnNoiseUpdate(ndc);
        OnTextureUpdate(tds);
    }
    
    private void Init()
    {
        AddToClassList("noise-preview-window");

        _textImage = new Image();
        _textImage.AddToClassList("grow");

        _toggleBtn = new Button(() => Toggle()) { text = "Show Texture Preview" };
        _toggleBtn.AddToClassList("preview-toggle");

        Add(_toggleBtn);

        _showNormals = new("Show Normals");
        _showNormals.value = false;
        _showNormals.RegisterValueChangedCallback(evt =>
        {
            // The shader flag is an int, 1 for shown and 0 for hidden.
            _material.SetInt("_showNormals", evt.newValue ? 1 : 0);
        });

        Add(_showNormals);

        CustomRenderTexture renderTexture = Resources.Load<CustomRenderTexture>("Materials/TexturePreviewRT");

        if (renderTexture == null)
        {
            Debug.LogError("Could not find a RenderTexture named 'TexturePreviewRT' in Resources!");
            return;
        }


        _textImage.image = renderTexture;

        _material = renderTexture.material;
        // Match the material to the toggle's starting value of false.
        _material.SetInt("_showNormals", _showNormals.value ? 1: 0);

        _noiseComputer = new();
        _noiseComputer.OnBufferChangedCallback += SetResultBuffer;
    }

    /// <summary>
    /// Item1 holds the colors and Item2 holds the normals.
    /// </summary>
    public void SetResultBuffer((ComputeBuffer, ComputeBuffer) buffers)
    {
        _material.SetBuffer("_colors", buffers.Item1);
        _material.SetBuffer("_normals", buffers.Item2);
    }
    #endregion

    /// <summary>
    /// TextureEditorUI.SaveToPng writes these arrays to images, so their length must be width times
    /// height.
    /// </summary>
    public float3[] GetNormals() =>
        _noiseComputer.GetNormals();

    public float3[] GetColorsArray() => 
        _noiseComputer.GetResult();

    public void Dispose()
    {
        _noiseComputer?.Dispose();
        _noiseComputer = null;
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
        // Without a target the preview has nowhere to draw, so Show returns early and Visible
        // stays false.
        if(Target == null) return;

        Visible = true;

        // Opening the texture preview hides the current noise data. TextureEditorUI.Show also
        // gives this preview no target while the noise is visible.
        UIManager.CurrentNoiseData.Hide();

        Insert(0, _textImage);

        _toggleBtn.text = "Hide Texture Preview";
    }

    public void Hide()
    {
        Visible = false;

        // Toggle calls Hide only after Show has added the image.
        Remove(_textImage);

        _toggleBtn.text = "Show Texture Preview";
        
    }

    public bool Toggle()
    {
        // Show and Hide set Visible themselves, so it follows what is on screen.
        if (!Visible)
            Show();
        else
            Hide();

        return Visible;
    }

    internal void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        // The float resolution is truncated to int. For example, 256.0 becomes 256, and
        // TextureEditorUI has already set z to 1.
        _material.SetInt("resX", (int)ndc.Data.Resolution.x);
        _material.SetInt("resY", (int)ndc.Data.Resolution.y);

        _noiseComputer.OnNoiseUpdate(ndc);
        // The computation runs right after the new noise is handed over. OnTextureUpdate below
        // does not call Compute.
        _noiseComputer.Compute();
    }

    public void OnTextureUpdate(TextureDataS tds)
    {

        _noiseComputer.OnTextureUpdate(tds);
    }
}
