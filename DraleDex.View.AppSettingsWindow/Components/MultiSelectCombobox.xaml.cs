/*
 * Drop-down of checkboxes for picking several entries from a key-to-value dictionary. Setting
 * ItemsSource rebuilds one unselected Node per key, and setting SelectedItems ticks the matching
 * nodes and refreshes the summary Text. A checkbox click works the other way: it rewrites
 * SelectedItems from the ticked nodes, passes their values to the settings store and rebuilds
 * Text. _appSettingsContext has to be assigned before the first click.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DraleDex.AppSettings;

namespace DraleDex.View.AppSettingsWindow.Components;

public partial class MultiSelectComboBox : UserControl
{
    /// <summary>
    /// The settings window assigns this from outside, and it receives the chosen values on every
    /// click.
    /// </summary>
    public IAppSettings _appSettingsContext;
    /// <summary>
    /// Holds one Node per ItemsSource key in dictionary order, and serves as the combo's item list.
    /// </summary>
    private ObservableCollection<Node?> _nodeList;

    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(Dictionary<string, string>), typeof(MultiSelectComboBox),
            new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

    public static readonly DependencyProperty SelectedItemsProperty =
        DependencyProperty.Register(nameof(SelectedItems), typeof(Dictionary<string, string>), typeof(MultiSelectComboBox),
            new FrameworkPropertyMetadata(null, OnSelectedItemsChanged));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(MultiSelectComboBox),
            new UIPropertyMetadata(string.Empty));

    public static readonly DependencyProperty DefaultTextProperty =
        DependencyProperty.Register(nameof(DefaultText), typeof(string), typeof(MultiSelectComboBox),
            new UIPropertyMetadata(string.Empty));

    public Dictionary<string, string> ItemsSource
    {
        get => (Dictionary<string, string>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public Dictionary<string, string>? SelectedItems
    {
        get => (Dictionary<string, string>?)GetValue(SelectedItemsProperty);
        set => SetValue(SelectedItemsProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string DefaultText
    {
        get => (string)GetValue(DefaultTextProperty);
        set => SetValue(DefaultTextProperty, value);
    }

    public MultiSelectComboBox()
    {
        InitializeComponent();
        _nodeList = [];
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MultiSelectComboBox ctrl)
            ctrl.DisplayInControl();
    }

    private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not MultiSelectComboBox ctrl) return;
        ctrl.SelectNodes();
        ctrl.SetText();
    }

    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        _ = (CheckBox)sender;
        _ = _nodeList.Count(x => x is { IsSelected: true });

        SetSelectedItems();
        SetText();
    }

    /// <summary>
    /// Only ticks nodes whose title is a key of SelectedItems; other nodes keep their current
    /// state, and keys with no node are skipped. The nodes must already exist, so ItemsSource has
    /// to be set first.
    /// </summary>
    private void SelectNodes()
    {
        foreach (var keyValue in SelectedItems!)
        {
            var node = _nodeList.FirstOrDefault(i => i.Title == keyValue.Key);
            if (node == null) continue;

            node.IsSelected = true;
        }
    }

    private void SetSelectedItems()
    {
        // Assigning a new dictionary here raises OnSelectedItemsChanged; filling an existing one
        // in place does not, because the property keeps the same reference.
        SelectedItems ??= [];
        SelectedItems.Clear();

        // Titles come from ItemsSource keys, so the lookup always finds them and Add never meets a
        // duplicate.
        foreach (var node in _nodeList.Where(node => node!.IsSelected && ItemsSource.Count > 0))
        {
            SelectedItems.Add(node.Title!, ItemsSource[node.Title!]);
        }

        AddSelectedLanguages();
    }

    public void AddSelectedLanguages()
    {
        // Values, not keys, are what gets saved: a selection of {"Title": "v1"} saves ["v1"].
        var selectedValues = SelectedItems!.Select(x => x.Value).ToArray();
        _appSettingsContext.SetPreferredLanguages(selectedValues);
    }

    private void DisplayInControl()
    {
        // Rebuilding drops all ticks; they come back only when SelectedItems changes again.
        _nodeList.Clear();
        if (ItemsSource.Count > 0)
            foreach (var node in ItemsSource.Select(keyValue => new Node(keyValue.Key)))
            {
                _nodeList.Add(node);
            }

        MultiSelectCombo.ItemsSource = _nodeList;
    }

    private void SetText()
    {
        if (SelectedItems != null)
        {
            var sb = new StringBuilder();
            foreach (Node? node in _nodeList)
                if (node is { IsSelected: true })
                {
                    sb.Append(node.Title);
                    sb.Append(", ");
                }

            // Ticking English and German gives "English, German, ", and cutting the last two
            // characters leaves "English, German". With nothing ticked the buffer is empty, so
            // Text is cleared and then falls back to DefaultText.
            if (sb.Length > 2)
                Text = sb.ToString()[..(sb.ToString().Length - 2)];
            else
                Text = string.Empty;
        }

        // This also covers a null SelectedItems, where the old Text is kept unless it is empty.
        if (string.IsNullOrEmpty(Text))
            Text = DefaultText;
    }
}
