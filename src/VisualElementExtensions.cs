using UnityEngine;
using UnityEngine.UIElements;

public static class VisualElementExtensions
{
    /// <summary>
    /// The active state is tracked only by this background color, so any other code that sets the
    /// same color makes a button count as active.
    /// </summary>
    private static Color _active = new(0.3f, 0.3f, 0.3f);
    public static void ToggleActive(this Button button)
    {
        if (button.style.backgroundColor == _active)
        {
            SetInactiveButton(button);
            return;
        }
        SetActiveButton(button);
    }
    public static void SetActiveButton(this Button button)
    {
        button.style.backgroundColor = _active;
    }

    public static void SetInactiveButton(this Button button)
    {
        // Clearing the inline style lets the USS class colors apply again.
        button.style.backgroundColor = StyleKeyword.Null;

    }

    /// <summary>
    /// Adds the class and returns the same element, typed as it came in, so calls can be chained.
    /// </summary>
    public static T AddClass<T>(this T element, string className) where T : VisualElement
    {
        element.AddToClassList(className);
        return element;
    }
}
