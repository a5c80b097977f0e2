/*
 * Provides a single row of large buttons that open and close the noise editor, benchmark and
 * texture editor panels through UIManager. The first MainButtons constructed, whether from UXML or
 * via Instance, registers itself as the instance and publishes its buttons through static
 * properties.
 */
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class MainButtons : VisualElement
{
    // Singleton implementation
    private static MainButtons _instance;
    public static MainButtons Instance
    {
        get
        {
            // Lazily constructs one. The constructor already stores itself in _instance, so this
            // assignment stores the same object.
            if (_instance == null)
            {
                // Create a new instance if it doesn't exist
                _instance = new MainButtons();
            }
            return _instance;
        }

        private set
        {
            // Ensure only one instance exists
            if (_instance != null)
            {
                Debug.LogError("More than one MainButtons instance detected.");
                throw new System.InvalidOperationException("More than one MainButtons instance detected.");
            }

            _instance = value;
        }
    }
    
    public static Button NoiseEditorBtn { get; private set; }
    public static Button BenchmarkBtn { get; private set; }
    public static Button TextureEditorBtn { get; private set; }

    public MainButtons()
    {
        // Enforce singleton pattern
        if (_instance != null)
        {
            Debug.LogError("Main buttons already exist!");
            // A later instance stays an empty element with no classes or buttons, and the static
            // button properties keep pointing at the first instance's buttons.
            return;
        }
        
        _instance = this;
        
        AddToClassList("main-buttons");
        AddToClassList("horizontal");
        NoiseEditorBtn = CreateButton("Noise Editor",
            () => UIManager.CurrentNoiseData.Toggle()
        );
        Add(NoiseEditorBtn);
        BenchmarkBtn = CreateButton("Benchmark", 
            () => UIManager.BenchmarkUI.Toggle()
        );
        Add(BenchmarkBtn);
        TextureEditorBtn = CreateButton("Texture Editor", 
            () => UIManager.TextureEditorUI.Toggle()
        );
        Add(TextureEditorBtn);
    }

    private Button CreateButton(string label, System.Action onClick)
    {
        var button = new Button
        {
            text = label
        };
        button.clicked += onClick;
        button.AddToClassList("dark");
        button.AddToClassList("grow");
        button.AddToClassList("button-big");
        // Buttons start with their background reset to the stylesheet value, which is the inactive
        // look.
        button.SetInactiveButton();
        return button;
    }

}
