/*
 * Contract for showing, hiding or toggling a UI Toolkit VisualElement target.
 */
using UnityEngine;
using UnityEngine.UIElements;

public interface IToggleable
{
    VisualElement Target { get; set; }
    bool Visible { get; set; }

    void Show();
    void Hide();

    bool Toggle();
}
