/*
 * Shows a list of toggleable elements of type T as rows under a foldout, with an add button whose
 * text carries the item count. BuildUI creates the header, the body and the button, and it must
 * run before AddItem or OnValueChanged, which use them. The constructor does not call it. Each
 * change made from a row goes through a full rebuild in OnValueChanged, which clears the body and
 * creates one row per item. Each row's closures therefore hold the index that row had when it was
 * built.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

[UxmlElement]
public partial class CustomListField<T>: Foldout where T : VisualElement, IToggleable, new()
{
    #region Var

    private VisualElement _header;

    private VisualElement _body;

    private Button _addButton;

    public List<T> ItemList;

    #endregion

    #region Methods

    public CustomListField() { }
    
    protected void BuildUI()
    {
        _header = new VisualElement();
        Add(_header);
        
        _body = new VisualElement();
        Add(_body);

        // Keeps a list assigned before BuildUI runs, so items filled in earlier are kept.
        if (ItemList == null)
        {
            ItemList = new List<T>();
        }
        
        _addButton = new Button(AddItem) { text = $"Add -- {ItemList.Count}" };
        _addButton.AddToClassList("list-add-button");
        _header.Add(_addButton);
    }

    protected virtual void OnValueChanged()
    {
        // Rebuilding every row keeps the captured indices matched to list positions. For example,
        // after deleting index 1 of three items, the item formerly at index 2 is rebuilt with
        // index 1 and labelled Item #2.
        _addButton.text = $"Add -- {ItemList.Count}";
        _body.Clear();
        for (int i = 0; i < ItemList.Count; i++)
        {
            VisualElement listItem = CreateListItemElement(i, OnValueChanged);
            _body.Add(listItem);
        }
    }

    /// <summary>
    /// Добавление нового элемента в список
    /// </summary>
    protected virtual void AddItem()
    {
        ItemList.Add(new T());
        OnValueChanged();
    }
    
    /// <summary>
    /// Создать визуальный узел для элемента коллекции
    /// </summary>
    /// <param name="index">Индекс элемента в коллекции</param>
    /// <param name="refreshCallback">Действие при обратном вызове</param>
    /// <returns>Визуальный элемент</returns>
    private VisualElement CreateListItemElement(int index, System.Action refreshCallback)
    {
        VisualElement item = new VisualElement();

        VisualElement buttons = new VisualElement();
        buttons.AddToClassList("list-item-buttons");

        Label label = new Label($"▼ Item #{index + 1}")
        {
            style =
            {
                flexGrow = 1,
            }
        };
        buttons.Add(label);
        label.RegisterCallback<ClickEvent>(evt =>
        {
            // Toggle returns the item's new visibility, so true shows the down arrow and false
            // shows the right arrow.
            if (ItemList[index].Toggle())
            {
                label.text = $"▼ Item #{index + 1}";
            }
            else
            {
                label.text = $"▶ Item #{index + 1}";
            }
        }, TrickleDown.NoTrickleDown);

        // The label starts with the down arrow unless the item's inline display style is None.
        if (ItemList[index].style.display == DisplayStyle.None)
        {
            label.text = $"▶ Item #{index + 1}";
        }

        Toggle toggle = new Toggle("Enabled")
        {
            value = ItemList[index].enabledSelf,
        };

        toggle.RegisterValueChangedCallback(evt =>
        {
            // The rows are rebuilt even though the list order does not change.
            ItemList[index].SetEnabled(evt.newValue);
            OnValueChanged();
        });

        buttons.Add(toggle);
        
        Button moveUpButton = new Button(() =>
        {
            // The first row has nothing above it, so the swap and the refresh are both skipped.
            if (index > 0)
            {
                T temp = ItemList[index];
                ItemList[index] = ItemList[index - 1];
                ItemList[index - 1] = temp;
                refreshCallback();
            }
        }) { text = "↑" };
        buttons.Add(moveUpButton);

        Button moveDownButton = new Button(() =>
        {
            // The last row has nothing below it, so nothing happens.
            if (index < ItemList.Count - 1)
            {
                T temp = ItemList[index];
                ItemList[index] = ItemList[index + 1];
                ItemList[index + 1] = temp;
                refreshCallback();
            }
        }) { text = "↓" };
        buttons.Add(moveDownButton);

        Button deleteButton = new Button(() =>
        {
            ItemList.RemoveAt(index);
            refreshCallback();
        }) { text = "✖" };
        buttons.Add(deleteButton);

        item.Add(buttons);
        // The item's own element is placed under its row of buttons.
        item.Add(ItemList[index]);
        
        moveUpButton.AddToClassList("list-item-button");
        moveDownButton.AddToClassList("list-item-button");
        deleteButton.AddToClassList("list-item-button");

        return item;
    }
    #endregion
}
