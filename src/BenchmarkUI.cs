/*
 * Runs timed noise-generation benchmarks and shows their results in a UI Toolkit panel. The
 * panel's toggles and enum field choose a ComputeNoiseBase implementation, which UpdateComputeMode
 * rebuilds on every change. While a run is active, OnUpdate computes noise on each call and
 * records frame times until EndBenchmark stops it. EndBenchmark logs a result label, then steps
 * through dimensions and resolutions (DimResSwitcher), setting combinations
 * (ComputeSettingsSwitcher) and compute modes (ComputeModeSwitcher), restarting the run each time.
 * Results are grouped per setting combination and saved as one JSON file through SaveLoadSystem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class BenchmarkUI : VisualElement, INoiseGetter, IToggleable
{
    private NoiseData _noiseData;
    public EComputeMode ComputeMode;
    private ComputeNoiseBase _noiseComputer;
    private bool _withReturnResult = false;

    #region BenchmarkState
    private bool _benchmarkIsRunning = false;
    /// <summary>
    /// Side lengths tried in order for each dimension count; DimResSwitcher turns each entry into a
    /// per-axis resolution that gives about entry³ points.
    /// </summary>
    private readonly int[] _testResolutions = { 32, 64, 128, 256, 320 };
    private int _currentTestResolution = 0;

    private float _frameStartTime;
    private float _startTime;
    private float _maxRunTime;
    private float _runningTime;
    private int _benchNumCalculations;
    /// <summary>
    /// Frame times in seconds for the current run, with 18000 entries preallocated; cleared by each
    /// StartBenchmark.
    /// </summary>
    public List<float> _benchDeltaTimes = new(300 * 60);
    /// <summary>
    /// Keyed by dimension label ("1D" to "4D"), then by point count as a string, then by metric
    /// name ("num_renders", "time_taken", "avg"); ResetLongBenchmarkState recreates the four
    /// dimension entries.
    /// </summary>
    private Dictionary<string, Dictionary<string, Dictionary<string, float>>> _benchFinalResultDict = new();

    #endregion

    /// <summary>
    /// Single live instance: the GameObject constructor throws if it is already set, and OnDestroy
    /// clears it.
    /// </summary>
    public static BenchmarkUI Instance { get; private set; }

    public VisualElement Target 
    { 
        // Always the right panel; Show and Hide clear it and add or remove this element.
        get { return UIManager.RightPanel; }
        set
        {
            Debug.LogWarning("This can't be changed");
        }
    }
    public bool Visible {get; set;}

    // UI field references
    private Button _noiseDataBtn;
    private VisualElement _noisePreviewTarget;
    private Toggle _withMeshUpdate;
    private Toggle _optimizedToggle;
    private VisualElement _cpuSpecificContainer;
    private Toggle _multiThreadedToggle;
    private Toggle _unityNoiseToggle;
    private Toggle _withReturnToggle;
    private Slider _benchmarkTimeSlider;
    private Button _btnSmallBench;
    private Button _toggleLongBenchmark;
    private ScrollView _benchmarkScrollbox;

    // External components
    private GameObject _quadTestingQuad;
    private NoiseToMaterial _noiseToMat;

    #region BenchmarkFlags
    private bool _smallBenchmark = false;
    private bool _computeOnce = false;
    #endregion

    private EnumField _computeModeField;

    public BenchmarkUI()
    {
        Debug.LogError("Default constructor isn't meant to be called");
        // Don't call anything else - let the instance remain null
    }

    /// <summary>
    /// BuildUI must run before UpdateComputeMode, which reads the toggles it creates. The toggles
    /// get their start values in object initializers, before their callbacks are registered, so the
    /// mesh-update callback does not run while _quadTestingQuad is still unassigned.
    /// </summary>
    public BenchmarkUI(GameObject quad)
    {
        if (Instance != null)
        {
            Debug.LogError("More than one BenchmarkUI");
            throw new InvalidOperationException("More than one BenchmarkUI instance detected.");
        }
        else
        {
            // Instance is set before the null-data check, which clears it again on failure.
            Instance = this;
        }

        _noiseData = UIManager.CurrentNoiseData;

        if (_noiseData == null)
        {
            Instance = null;
            throw new InvalidOperationException("CurrentNoiseData is null. Please set a valid NoiseData before using BenchmarkUI.");
        }

        BuildUI();
        _quadTestingQuad = quad;
        _quadTestingQuad.SetActive(false);
        _noiseToMat = _quadTestingQuad.GetComponent<NoiseToMaterial>();
        UpdateComputeMode();
    }

    /// <summary>
    /// Replaces _noiseComputer with a new implementation chosen by ComputeMode and the toggles: the
    /// optimized toggle picks the Burst or shared-memory class over the plain one, and the
    /// mesh-update toggle picks the constructor that also takes _noiseToMat. Toggle callbacks and
    /// the compute-mode field call it on every change.
    /// </summary>
    public void UpdateComputeMode()
    {
        NoiseDataContainer dataContainer = _noiseData.GetNoiseDataStructs();
        
        // Dispose existing computer if it exists
        _noiseComputer?.Dispose();
        
        // Only this branch hands the NoiseToMaterial component to the computer.
        if (_withMeshUpdate.value)
        {
            switch (ComputeMode)
            {
                case EComputeMode.CPU_CSharp:
                    _noiseComputer = _optimizedToggle.value 
                        ? new ComputeCPUNoiseDataBurst(dataContainer, _noiseToMat, _optimizedToggle.value)
                        {
                            ComputeParallel = _multiThreadedToggle.value,
                            UseUnityNoise = _unityNoiseToggle.value
                        }
                        : new ComputeCPUNoiseData(dataContainer, _noiseToMat, _optimizedToggle.value)
                        {
                            ComputeParallel = _multiThreadedToggle.value,
                            UseUnityNoise = _unityNoiseToggle.value
                        };
                    break;
                case EComputeMode.CPU_UsingJobsSystem:
                    _noiseComputer = _optimizedToggle.value
                        ? new ComputeCPUNoiseJobsBurst(dataContainer, _noiseToMat, _optimizedToggle.value)
                        {
                            ComputeParallel = _multiThreadedToggle.value,
                            UseUnityNoise = _unityNoiseToggle.value
                        }
                        : new ComputeCPUNoiseJobs(dataContainer, _noiseToMat, _optimizedToggle.value)
                        {
                            ComputeParallel = _multiThreadedToggle.value,
                            UseUnityNoise = _unityNoiseToggle.value
                        };
                    break;
                case EComputeMode.GPU:
                    _noiseComputer = _optimizedToggle.value
                        ? new ComputeGPUNoiseData(dataContainer, _noiseToMat, _optimizedToggle.value)
                        : new ComputeGPUNoiseDataNaive(dataContainer, _noiseToMat, _optimizedToggle.value);
                    break;
            }
        }
        else
        {
            switch (ComputeMode)
            {
                case EComputeMode.CPU_CSharp:
                    _noiseComputer = _optimizedToggle.value
                        ? new ComputeCPUNoiseDataBurst(dataContainer, _optimizedToggle.value)
                        {
                            ComputeParallel = _multiThreadedToggle.value,
                            UseUnityNoise = _unityNoiseToggle.value
                        }
                        : new ComputeCPUNoiseData(dataContainer, _optimizedToggle.value)
                        {
                            ComputeParallel = _multiThreadedToggle.value,
                            UseUnityNoise = _unityNoiseToggle.value
                        };
                    break;
                case EComputeMode.CPU_UsingJobsSystem:
                    _noiseComputer = _optimizedToggle.value
                        ? new ComputeCPUNoiseJobsBurst(dataContainer, _optimizedToggle.value)
                        {
                            ComputeParallel = _multiThreadedToggle.value,
                            UseUnityNoise = _unityNoiseToggle.value
                        }
                        : new ComputeCPUNoiseJobs(dataContainer, _optimizedToggle.value)
                        {
                            ComputeParallel = _multiThreadedToggle.value,
                            UseUnityNoise = _unityNoiseToggle.value
                        };
                    break;
                case EComputeMode.GPU:
                    _noiseComputer = _optimizedToggle.value
                        ? new ComputeGPUNoiseData(dataContainer, _optimizedToggle.value)
                        : new ComputeGPUNoiseDataNaive(dataContainer, _optimizedToggle.value);
                    break;
            }
        }

        // Update UI based on compute mode
        if (ComputeMode == EComputeMode.GPU)
        {
            _optimizedToggle.label = "SharedMemory";
            _multiThreadedToggle.SetEnabled(false);
            _unityNoiseToggle.SetEnabled(false);
        }
        else
        {
            _optimizedToggle.label = "BurstCompiled";
            _multiThreadedToggle.SetEnabled(true);
            _unityNoiseToggle.SetEnabled(true);
        }
    }

    /// <summary>
    /// Rebinds the panel to the given noise data: its preview is drawn into this panel and the
    /// select button shows its name.
    /// </summary>
    public void GetNoise(NoiseData noiseData)
    {
        _noiseData = noiseData;
        _noiseData.NoisePreview.Target = _noisePreviewTarget;
        _noiseDataBtn.text = "Selected Noise: " + _noiseData.NoiseName;
    }

    private void BuildUI()
    {
        AddToClassList("noise-menu");

        var title = new Label("Benchmark Noises");
        title.AddToClassList("title");
        Add(title);

        var container = new ScrollView();
        container.AddToClassList("grow");

        var noiseContainer = new Foldout() { text = "Noise Data" };
        container.Add(noiseContainer);

        _noisePreviewTarget = new VisualElement();
        noiseContainer.Add(_noisePreviewTarget);

        // Makes this noise data the current one before toggling its own view.
        _noiseDataBtn = new Button(() =>
        {
            UIManager.CurrentNoiseData = _noiseData;
            _noiseData.Toggle();
        })
        {
            text = "Selected Noise: " + _noiseData.NoiseName
        };
        _noiseDataBtn.AddToClassList("grow");
        noiseContainer.Add(_noiseDataBtn);

        var loadNoise = new Button(() => UIManager.NoiseLoader.Toggle())
        {
            text = "Load Noise"
        };
        loadNoise.AddToClassList("dark");
        noiseContainer.Add(loadNoise);

        _computeModeField = new EnumField("Compute mode", ComputeMode);
        // Setting _computeModeField.value in code also reaches this callback, which is how
        // ToggleLongBenchmark and ComputeModeSwitcher rebuild the computer.
        _computeModeField.RegisterValueChangedCallback(evt => {
            ComputeMode = (EComputeMode)evt.newValue;
            UpdateComputeMode();
        });
        container.Add(_computeModeField);

        _cpuSpecificContainer = new Foldout(){text = "CPU specific"};

        _unityNoiseToggle = new Toggle("Use Unity noise functions"){ value = false };
        _unityNoiseToggle.RegisterValueChangedCallback(evt => UpdateComputeMode());
        _cpuSpecificContainer.Add(_unityNoiseToggle);

        _multiThreadedToggle = new Toggle("Multi-threaded") { value = true };
        _multiThreadedToggle.RegisterValueChangedCallback(evt => UpdateComputeMode());
        _cpuSpecificContainer.Add(_multiThreadedToggle);

        container.Add(_cpuSpecificContainer);

        _optimizedToggle = new Toggle("Burst compiled") { value = true };
        _optimizedToggle.RegisterValueChangedCallback(evt => UpdateComputeMode());
        container.Add(_optimizedToggle);

        _withMeshUpdate = new Toggle("With mesh update") { value = false };
        _withMeshUpdate.RegisterValueChangedCallback(evt => {
            _quadTestingQuad.SetActive(evt.newValue);
            UpdateComputeMode();
        });
        container.Add(_withMeshUpdate);

        _withReturnToggle = new Toggle("With Return Results"){ value = false };
        // This field, not the toggle, is what OnUpdate and GetBenchmarkName read.
        _withReturnToggle.RegisterValueChangedCallback(evt => _withReturnResult = evt.newValue);
        container.Add(_withReturnToggle);

        _benchmarkTimeSlider = new Slider("Duration of benchmark", 0f, 10f)
            {
                lowValue = 1f,
                highValue = 60f,
                showInputField = true
            };
        // _maxRunTime is also read back from the slider in StartBenchmark, so each run uses the
        // current slider value.
        _benchmarkTimeSlider.RegisterValueChangedCallback(evt =>{
            _maxRunTime = evt.newValue;
            _btnSmallBench.text = string.Format("Start Small Benchmark ({0}s)", _benchmarkTimeSlider.value);
        });
        container.Add(_benchmarkTimeSlider);
        var testingFoldout = new Foldout() { text = "Short benchmark" };
        var ButtonsContainer = new VisualElement();
        ButtonsContainer.AddToClassList("grow");
        ButtonsContainer.AddToClassList("horizontal");
        testingFoldout.Add(ButtonsContainer);
        container.Add(testingFoldout);
        // Resets to 1D at the first test resolution and runs through every dimension and
        // resolution with the current settings. EndBenchmark saves one file and stops because
        // _smallBenchmark is set.
        _btnSmallBench = new Button(() =>
        {
            _smallBenchmark = true;
            _computeOnce = false;
            ResetLongBenchmarkState();
            StartBenchmark();
        })
        {
            text = string.Format("Start Small Benchmark ({0}s)", _benchmarkTimeSlider.value)
        };
        _btnSmallBench.AddToClassList("grow");
        ButtonsContainer.Add(_btnSmallBench);
        // Does not reset dimensions or resolution; OnUpdate ends the run on the first recorded
        // frame, and EndBenchmark only adds the result label.
        var btnComputeOnce = new Button(() =>
        {
            _computeOnce = true;
            _smallBenchmark = false;
            StartBenchmark();
        })
        {
            text = "Compute Once"
        };
        btnComputeOnce.AddToClassList("grow");
        ButtonsContainer.Add(btnComputeOnce);

        var longBenchmarkFoldout = new Foldout() { text = "Long benchmark settings" };
        _toggleLongBenchmark = new Button(() =>
        {
            _smallBenchmark = false;
            _computeOnce = false;
            ToggleLongBenchmark();
        })
        {
            text = "Start Long Benchmark"
        };
        longBenchmarkFoldout.Add(_toggleLongBenchmark);
        container.Add(longBenchmarkFoldout);

        var scrollboxFoldout = new Foldout(){text = "Benchmark Results", value = false};
        _benchmarkScrollbox = new ScrollView();
        scrollboxFoldout.Add(_benchmarkScrollbox);
        container.Add(scrollboxFoldout);

        Add(container);
    }

    /// <summary>
    /// Starts or stops the long run over compute modes and setting combinations. It starts at GPU
    /// and moves through the enum values declared after it. Setting _currentBenchSetting to -1 and
    /// then calling ComputeSettingsSwitcher selects combination 0, with all benchmark toggles off.
    /// </summary>
    public void ToggleLongBenchmark()
    {
        if (_benchmarkIsRunning)
        {
            // Set before EndBenchmark checks it, so the stopped run is neither saved nor continued.
            _computeOnce = true;
            EndBenchmark();
            return;
        }
        
        _computeModeField.value = EComputeMode.GPU;
        ResetLongBenchmarkState();
        _currentBenchSetting = -1;
        ComputeSettingsSwitcher();

        StartBenchmark();
    }

    /// <summary>
    /// Resolution starts at 32³ = 32768 on every axis, so a 1D run covers 32768 points, the same
    /// count as a 3D run at 32 per axis.
    /// </summary>
    private void ResetLongBenchmarkState()
    {
        _noiseData.Dimensions = 1;
        _currentTestResolution = 0;
        int res = (int)math.pow(_testResolutions[0], 3);
        _noiseData.Resolution = new int4(res, res, res, 1);
        _benchFinalResultDict = new()
        {
            {"1D", new()},
            {"2D", new()},
            {"3D", new()},
            {"4D", new()}
        };
    }


    /// <summary>
    /// Sets up timing state and pushes the current noise structs, with any changed dimensions or
    /// resolution, to the computer before OnUpdate starts computing. Noise data editing stays
    /// disabled until EndBenchmark.
    /// </summary>
    private void StartBenchmark()
    {
        _toggleLongBenchmark.SetActiveButton();
        _toggleLongBenchmark.text = "Stop Benchmark";

        _maxRunTime = _benchmarkTimeSlider.value;
        _frameStartTime = Time.realtimeSinceStartup;
        _startTime = _frameStartTime;
        // OnUpdate adds each frame time to this, and frames are not recorded until it reaches
        // zero. For example, with frames of 0.4 s and 0.7 s, it goes to -0.6 and then 0.1, so only
        // the second frame is recorded.
        _runningTime = ComputeMode == EComputeMode.GPU ? -1 : 0;  // Need to -1 because rendering only begins when Camera first renders
        _benchNumCalculations = 0;
        _benchDeltaTimes.Clear();

        _noiseData.SetEnabled(false);
        _noiseComputer.OnNoiseUpdate(_noiseData.GetNoiseDataStructs());
        _benchmarkIsRunning = true;
    }

    /// <summary>
    /// Finishes the current run and chooses what runs next: the next resolution or dimension,
    /// otherwise saving the file and moving to the next setting combination, otherwise the next
    /// compute mode. Each path that continues calls StartBenchmark again, so a long run chains
    /// without further input.
    /// </summary>
    private void EndBenchmark()
    {
        _noiseData.SetEnabled(true);
        _toggleLongBenchmark.SetInactiveButton();
        _toggleLongBenchmark.text = "Start Benchmark";
        _benchmarkIsRunning = false;
        
        // A run stopped before any frame has been recorded, for example during the GPU warm-up,
        // has no samples; its average is taken as 0.
        float avg = _benchDeltaTimes.DefaultIfEmpty().Average();

        Dictionary<string, float> results = new()
        {
            { "num_renders", _benchNumCalculations },
            { "time_taken", _runningTime },
            { "avg", avg}
        };
        _benchmarkScrollbox.Add(WriteBenchmarkResultsToLabel(avg));
        if(_computeOnce)
        {
            return;
        }
        // 4D is capped at three axes, which matches DimResSwitcher. Point counts at the first
        // resolution are 1D 32768, 2D 181² = 32761, 3D and 4D 32³ = 32768.
        int numOfDimensions = math.min(_noiseData.Dimensions, 3);
        int numOfPixels = (int)(math.pow(_noiseData.Resolution.x, numOfDimensions));
        _benchFinalResultDict[string.Format("{0}D", _noiseData.Dimensions)].Add(
            string.Format("{0}", numOfPixels),
            results);

        if(DimResSwitcher(avg))
        {
            StartBenchmark();
            return;
        }
        // Reached after 4D is done; the file name comes from the setting combination still active.
        SaveLoadSystem.SaveBenchmark(GetBenchmarkName(), _benchFinalResultDict);
        _benchFinalResultDict.Clear();
        if(_smallBenchmark)
        {
            return;
        }
        // Dimensions and resolution go back to 1D at 32 before the next combination or mode
        // starts.
        ResetLongBenchmarkState();
        if(ComputeSettingsSwitcher())
        {
            StartBenchmark();
            return;
        }
        if(ComputeModeSwitcher())
        {
            _currentBenchSetting = -1;
            ComputeSettingsSwitcher();
            StartBenchmark();
            return;
        }
    }

    /// <summary>
    /// Measures real time between successive calls, so each recorded delta covers one Compute call,
    /// plus GetResult when enabled, and whatever else ran that frame.
    /// </summary>
    public void OnUpdate()
    {
        if (!_benchmarkIsRunning)
        {
            return;
        }

        _noiseComputer.Compute();
        if (_withReturnResult)
        {
            _noiseComputer.GetResult();
        }

        // update for next frame
        float now = Time.realtimeSinceStartup;
        float deltaTime = now - _frameStartTime;
        _frameStartTime = now;
        _runningTime += deltaTime;
        if (_runningTime < 0) // Need to -1 because rendering only begins when Camera first renders
        {
            return;
        }
        
        _benchDeltaTimes.Add(deltaTime); // Dont record first time passed
        _benchNumCalculations++;

        // A run ends after one recorded frame for Compute Once, after a single very long frame, or
        // once the recorded time passes the slider duration.
        if (_computeOnce || deltaTime > 5000f || _runningTime > _maxRunTime)
        {
            EndBenchmark();
        }
    }

    /// <summary>
    /// Returns true when another run should start at a new resolution, and false after 4D has run
    /// out of resolutions. It moves to the next resolution only while the average frame time stays
    /// under 5 seconds; otherwise it moves to the next dimension count at the first resolution.
    /// </summary>
    public bool DimResSwitcher(float avg)
    {
        int numOfDimensions = math.min(_noiseData.Dimensions, 3);
        _currentTestResolution++;

        if (_currentTestResolution < _testResolutions.Length && avg < 5)
        {
            int newRes = _testResolutions[_currentTestResolution];
            if (numOfDimensions == 1)
            {
                // 1D uses side³ points on its one axis, for example 64 gives 262144.
                newRes = (int)math.pow(newRes, 3);
            }
            if (numOfDimensions == 2)
            {
                // 2D uses side^1.5 per axis, so two axes give about side³ points. For example, 64
                // gives 512, and 512² = 262144 = 64³.
                newRes = (int)math.pow(newRes, 1.5f);
            }

            _noiseData.Resolution = new int4(newRes, newRes, newRes, 1);
            return true;
        }
        
        // 4D is the last dimension count. Resetting the index here leaves the next sweep starting
        // at the first resolution.
        if (_noiseData.Dimensions == 4)
        {
            _currentTestResolution = 0;
            return false;
        }
        
        _noiseData.Dimensions++;
        _currentTestResolution = 0;
        numOfDimensions = math.min(_noiseData.Dimensions, 3);

        int newXYZ = _testResolutions[_currentTestResolution];
        if(numOfDimensions == 1){
            newXYZ = (int)math.pow(newXYZ, 3);
        }
        if(numOfDimensions == 2){
            newXYZ = (int)math.pow(newXYZ, 1.5f);
        }
        _noiseData.Resolution = new int4(newXYZ, newXYZ, newXYZ, 1);
        return true;
    }

    private int _currentBenchSetting;

    /// <summary>
    /// Advances to the next setting combination and applies it through the toggles, whose callbacks
    /// rebuild the computer. The bits of the index set with-return (bit 0), mesh update (bit 1),
    /// optimized (bit 2), and on CPU also multi-threaded (bit 3) and Unity noise (bit 4). For
    /// example, index 5 (binary 101) turns on return and optimized and turns off mesh update. GPU
    /// uses 8 combinations and CPU uses 32; the method returns false once these are used up.
    /// </summary>
    private bool ComputeSettingsSwitcher()
    {
        _currentBenchSetting++;
        int numOfSettingOptions = ComputeMode == EComputeMode.GPU ? 8 : 32;
        if (_currentBenchSetting >= numOfSettingOptions)
        {
            return false;
        }
        _withReturnToggle.value = (_currentBenchSetting & (1 << 0)) != 0;
        _withMeshUpdate.value = (_currentBenchSetting & (1 << 1)) != 0;
        _optimizedToggle.value = (_currentBenchSetting & (1 << 2)) != 0;
        if(numOfSettingOptions == 8)
        {
            return true;
        }
        _multiThreadedToggle.value = (_currentBenchSetting & (1 << 3)) != 0;
        _unityNoiseToggle.value = (_currentBenchSetting & (1 << 4)) != 0;

        return true;
    }

    /// <summary>
    /// Moves ComputeMode to the next enum value and returns false when it is already at the value
    /// whose number is the count minus one. Assigning the field value runs its callback, which
    /// rebuilds the computer.
    /// </summary>
    private bool ComputeModeSwitcher()
    {
        int maxOptions = Enum.GetValues(typeof(EComputeMode)).Length;
        if(ComputeMode == (EComputeMode)(maxOptions - 1))
        {
            return false;
        }
        ComputeMode++;
        _computeModeField.value = ComputeMode;
        return true;
    }

    /// <summary>
    /// Registers this panel with the noise loader so loaded noise arrives through GetNoise, then
    /// takes over the right panel.
    /// </summary>
    public void Show()
    {
        Visible = true;
        _quadTestingQuad.SetActive(_withMeshUpdate.value);
        UIManager.NoiseLoader.Subscribe(this);           
        UIManager.TextureEditorUI.Hide();
        MainButtons.BenchmarkBtn.SetActiveButton();
        GetNoise(UIManager.CurrentNoiseData);
        Target.Clear();
        Target.Add(this);
    }

    public void Hide()
    {
        Visible = false;
        _quadTestingQuad.SetActive(false);
        UIManager.NoiseLoader.Unsubscribe(this);
        Target.Clear();
        // The preview returns to the right panel only if the current noise data is visible.
        _noiseData.NoisePreview.Target = UIManager.CurrentNoiseData.Visible ? UIManager.RightPanel : null;
        MainButtons.BenchmarkBtn.SetInactiveButton();
    }

    public bool Toggle()
    {
        if (Visible) Hide();
        else Show();
        return Visible;
    }

    /// <summary>
    /// The name is built from the noise name, compute mode and active options, for example
    /// "{NoiseName}-GPU_SharedMemory_with_return.json". The multi-threaded and Unity-noise parts
    /// are left out on GPU, where those toggles are disabled.
    /// </summary>
    public string GetBenchmarkName()
    {
        string optimized = _optimizedToggle.value ? "_" + _optimizedToggle.label : "";
        string withReturn = _withReturnResult ? "_with_return" : "";
        string multiThreaded = _multiThreadedToggle.value && ComputeMode != EComputeMode.GPU ? "_multi_threaded" : "";
        string unityNoise = _unityNoiseToggle.value && ComputeMode != EComputeMode.GPU ? "_unity_noise" : "";
        string withMeshUpdate = _withMeshUpdate.value ? "_with_mesh_update" : "";
        return $"{_noiseData.NoiseName}-{ComputeMode}{unityNoise}{optimized}{withMeshUpdate}{withReturn}{multiThreaded}.json";
    }

    private bool _darkerLabel = true;
    /// <summary>
    /// Builds a result label; successive labels alternate the "bit-darker" class so entries in the
    /// results list can be told apart. As an example of the last line, an average of 0.016 s shows
    /// "16ms" and "62.50" FPS.
    /// </summary>
    private Label WriteBenchmarkResultsToLabel(float avg)
    {
        Label text = new();
        if(_darkerLabel)
        {
            text.AddToClassList("bit-darker");
        }        
        _darkerLabel = !_darkerLabel;
        text.text += GetBenchmarkName() + "\n";
        text.text += $"Dimensions = {_noiseData.Dimensions}D; Resolution = {_noiseData.Resolution.x}\n";
        text.text += $"Number of renders = {_benchNumCalculations}\n";
        text.text += $"Time taken = {_runningTime:F2} seconds;\n";
        text.text += $"Avg deltatime = {avg * 1000:F0}ms; Avg FPS = {1f / avg:F2}\n";
        

        return text;
    }

    /// <summary>
    /// Disposes the active computer and the material helper, then clears Instance so the
    /// constructor can create a new panel.
    /// </summary>
    public void OnDestroy()
    {
        // Dispose of the compute noise handler
        _noiseComputer.Dispose();
        _noiseToMat?.OnDestroy();
        // A scene loaded again builds its own benchmark screen.
        Instance = null;
    }

}
