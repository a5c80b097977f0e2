/*
 * Shows a centered panel listing the default noise and every saved noise. Each entry has a button
 * to load it and, except for the default, a delete button. Loading passes the NoiseData to every
 * subscribed INoiseGetter and then removes the panel from its parent. The panel is attached to and
 * detached from Target, which must be set before Show, Hide or Toggle are used; setting Target
 * also rebuilds the list from UIManager's current noises.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class NoiseLoader : VisualElement, IToggleable
{
    private VisualElement _target;
    /// <summary>
    /// Because this is a set, subscribing the same getter twice still delivers each noise to it
    /// only once.
    /// </summary>
    private readonly HashSet<INoiseGetter> _noiseGetters = new();
    private ScrollView _noiseList;

    public VisualElement Target
    {
        get => _target;
        set
        {
            _target = value;
            Reload();
        }
    }

    public bool Visible { get; set; }

    public NoiseLoader()
    {
        _noiseGetters = new HashSet<INoiseGetter>();
        AddToClassList("center-screen");
        BuildTitle();
        BuildList();
    }

    private void BuildList()
    {
        var defaultButton = BuildNoiseButton(
            UIManager.DefaultNoiseData, false);
        _noiseList.Add(defaultButton);
        
        // Names are copied into a sorted set, so rows appear in default string order regardless of
        // dictionary order.
        foreach (string noiseName in new SortedSet<string>(UIManager.Instance.Noises.Keys))
        {
            var ld = BuildNoiseButton(
                UIManager.Instance.Noises[noiseName]);
            _noiseList.Add(ld);
        }

        Add(_noiseList);
    }

    private VisualElement BuildNoiseButton(NoiseData nd,
        bool notDefault = true)
    {
        VisualElement ldElement = new();
        ldElement.AddToClassList("horizontal");
        var button = new Button(() =>
        {
            SendNoise(nd);
            this.parent.Remove(this);
        })
        {
            text = nd.NoiseName
        };
        button.AddToClassList("w-max");
        button.AddToClassList("grow");
        ldElement.Add(button);

        var deleteButton = new Button(() =>
        {
            // Deletion disposes the data, drops it from the shared dictionary, removes its saved
            // file and then removes only this row; other rows stay as they are.
            nd.Dispose();
            UIManager.Instance.Noises.Remove(nd.NoiseName);
            SaveLoadSystem.DeleteNoiseDataFile(nd.NoiseName);
            _noiseList.Remove(ldElement);
        })
        {
            text = "🗑️"
        };
        deleteButton.SetEnabled(notDefault);
        deleteButton.AddToClassList("close-button");
        ldElement.Add(deleteButton);
        return ldElement;
    }

    private void BuildTitle()
    {
        var title = new VisualElement();
        title.AddToClassList("title");
        title.AddToClassList("horizontal");
        var label = new Label("Load Noises");
        label.AddToClassList("grow");
        var button = new Button(() =>
        {
            parent.Remove(this);
        })
        {
            text = "✖"
        };
        button.AddToClassList("close-button");

        title.Add(label);
        title.Add(button);
        Add(title);
        
        _noiseList = new ScrollView();
        _noiseList.AddToClassList("grow");
    }
    
    private void Reload()
    {
        _noiseList.Clear();
        BuildList();
    }
    
    public void SendNoise(NoiseData noiseData)
    {
        // The data is marked dirty before any getter receives it, and getters are called in the
        // set's unspecified order.
        noiseData.MarkDirty(true);
        foreach (var noiseGetter in _noiseGetters)
        {
            noiseGetter.GetNoise(noiseData);
        }
    }

    public void Subscribe(INoiseGetter noiseGetter)
    {
        _noiseGetters.Add(noiseGetter);
    }

    public void Unsubscribe(INoiseGetter noiseGetter)
    {
        if (_noiseGetters.Contains(noiseGetter))
        {
            _noiseGetters.Remove(noiseGetter);
        }
    }

    public void UnsubscribeAll()
    {
        _noiseGetters.Clear();
    }

    public void Show()
    {
        if(!_target.Contains(this))
            _target.Add(this);
        Visible = true;
        Reload();
    }

    public void Hide()
    {
        if(_target.Contains(this))
            _target.Remove(this);
        Visible = false;
    }
    
    public bool Toggle()
    {
        // Visibility is read from whether the panel is actually inside Target, since the close and
        // load buttons remove it without touching Visible. The return value is true when the panel
        // has just been shown.
        Visible = _target.Contains(this);
        if(Visible)
            Hide();
        else
            Show();
        return Visible;
    }
}
