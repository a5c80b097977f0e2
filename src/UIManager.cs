/*
 * Builds the app's UI Toolkit root from one live instance: a two-column layout whose panels each
 * show one element at a time, plus the loaders, the benchmark view and the texture editor. It
 * keeps saved noises keyed by file name and disposes them on reload and on destroy. A default
 * noise starts as the current one. GetNoise swaps the current noise, carries the preview's
 * visibility and target over, and shows the new noise if the old one sat in the left panel. A
 * Readme asset type with headed sections is declared alongside.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using ColorUtility = UnityEngine.ColorUtility;
using UnityColor = UnityEngine.Color;

public class UIManager : MonoBehaviour, INoiseGetter
{
    //singleton
    public static UIManager Instance;

    /// <summary>
    /// Added to the root in Start before any element is built.
    /// </summary>
    public StyleSheet StyleSheet;
    
    // serializeField if saving/loading noisegraph is acceptable
    [SerializeField] Gradient gradient;

    VisualElement _root;
    public MainButtons MainButtons { get; private set; }
    public static VisualElement LeftPanel, RightPanel;
    public static NoiseData DefaultNoiseData { get; private set; }
    public static NoiseData CurrentNoiseData { get; set; }
    public Dictionary<string, NoiseData> Noises { get; private set; } = new Dictionary<string, NoiseData>();
    public static BenchmarkUI BenchmarkUI { get; private set; }
    public static TextureEditorUI TextureEditorUI { get; private set; }
    public static NoiseLoader NoiseLoader { get; private set; }
    public static TextureLoader TextureLoader { get; private set; }
    
    private void Start()
    {
        // A later instance destroys its own GameObject and leaves the static panels and noises to
        // the first instance.
        if(Instance != null)
        {
            Debug.LogError("Multiple instances of UIManager detected. Destroying the new instance.");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Needs a UIDocument on the same GameObject.
        var uiDocument = GetComponent<UIDocument>();
        _root = uiDocument.rootVisualElement;
        _root.styleSheets.Add(StyleSheet);

        //2 columns layout

        var col = new VisualElement();
        col.AddToClassList("horizontal");
        col.AddToClassList("grow");
            
        // The panels are static, so other code can reach the layout once Start has run.
        LeftPanel = new VisualElement(){name=nameof(LeftPanel)};
        LeftPanel.AddToClassList("grow");
        LeftPanel.AddToClassList("size-100");

        RightPanel = new VisualElement(){name=nameof(RightPanel)};
        RightPanel.AddToClassList("grow");
        RightPanel.AddToClassList("size-100");
        
        col.Add(LeftPanel);
        col.Add(RightPanel);
        
        _root.Add(col);

        // Saved noises are loaded before the current noise is chosen. A default noise left from an
        // earlier scene is disposed and built anew for this scene's panels; the loaded noises of
        // that scene were disposed by its OnDestroy.
        LoadNoisesFromFiles();
        
        DefaultNoiseData?.Dispose();

        DefaultNoiseData = new NoiseData();

        CurrentNoiseData = DefaultNoiseData;

        TextureLoader = new TextureLoader();
        TextureLoader.Target = _root;
        BenchmarkUI = new BenchmarkUI(Instantiate(Resources.Load<GameObject>("Prefabs/BenchQuad")));
        // Built with CurrentNoiseData, which at this point is the default noise assigned just
        // above.
        TextureEditorUI = new TextureEditorUI(CurrentNoiseData);
        NoiseLoader = new NoiseLoader();
        NoiseLoader.Subscribe(this);
        NoiseLoader.Target = _root;
        MainButtons = global::MainButtons.Instance;
        _root.Add(MainButtons);
    }

    private void Update()
    {
        // Drives the benchmark view once per frame.
        BenchmarkUI?.OnUpdate();
    }

    void OnDestroy()
    {
        // A second instance that destroyed itself in Start leaves the first one's state alone.
        if (Instance != this) return;
        // DefaultNoiseData is not disposed here; Start disposes it when the next instance starts.
        foreach (var nd in Noises.Values)
        {
            nd.Dispose();
        }
        BenchmarkUI.OnDestroy();
        Instance = null;
    }
    
    void LoadNoisesFromFiles()
    {
        // Previously loaded noises are disposed and dropped, so a reload keeps no old entries.
        foreach (var nd in Noises.Values)
        {
            nd.Dispose();
        }
        Noises.Clear();

        var fileNames = SaveLoadSystem.GetNoiseDataFileNames();
        foreach (var fileName in fileNames)
        {
            var noiseDataContainer = SaveLoadSystem.LoadNoiseData(fileName);
            // A file that fails to load gives a null container and is skipped; a repeated file
            // name overwrites the earlier entry.
            if (noiseDataContainer != null)
            {
                Noises[fileName] = new NoiseData(noiseDataContainer, fileName);
            }
        }
    }
    
    public void GetNoise(NoiseData nd)
    {
        // Preview state is read from the old noise before the swap. Its Target is then cleared so
        // that only the new noise's preview holds it.
        bool wasVisible = CurrentNoiseData.NoisePreview.Visible;
        var target = CurrentNoiseData.NoisePreview.Target;
        // Contains checks every descendant, so the old noise counts even when it is nested inside
        // the left panel.
        var isLeftCol = LeftPanel.Contains(CurrentNoiseData);
        CurrentNoiseData.NoisePreview.Target = null;
        CurrentNoiseData = nd;
        if (wasVisible) CurrentNoiseData.NoisePreview.Show();
        else CurrentNoiseData.NoisePreview.Hide();
        CurrentNoiseData.NoisePreview.Target = target;
        if (isLeftCol)
        {
            CurrentNoiseData.Show();
        }
    }

    public void AddToLeftPanel(VisualElement element)
    {
        // Only direct children are checked here, while AddToRightPanel checks any descendant. An
        // element already shown stays in place; otherwise the panel is emptied so that it holds
        // just the new element.
        if (LeftPanel.Children().Contains(element))
            return;
        
        if (LeftPanel.childCount > 0)
        {
            LeftPanel.Clear();
        }
        LeftPanel.Add(element);
    }
    public void AddToRightPanel(VisualElement element)
    {
        if (RightPanel.Contains(element))
            return;
        
        if(RightPanel.childCount > 0)
        {
            RightPanel.Clear();
        }
        RightPanel.Add(element);
    }
}

/// <summary>
/// An asset holding an icon, a title and headed text sections with optional link text and a URL.
/// </summary>
public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [System.Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
