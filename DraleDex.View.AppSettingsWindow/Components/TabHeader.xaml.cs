/*
 * Tab caption control with an image, a text and a localisation id. Each is a dependency property
 * so markup can bind or style it; the code here only stores the values, with a null image and
 * empty strings as defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DraleDex.View.AppSettingsWindow.Components;

public partial class TabHeader : UserControl
{
    public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(TabHeader), new PropertyMetadata(null));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(TabHeader), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty LocalizationTextIdProperty =
        DependencyProperty.Register(nameof(LocalizationTextId), typeof(string), typeof(TabHeader), new PropertyMetadata(string.Empty));

    /// <summary>
    /// The CLR wrappers only forward to GetValue and SetValue, so bindings that set the property
    /// directly never run any code placed in them.
    /// </summary>
    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string LocalizationTextId
    {
        get => (string)GetValue(LocalizationTextIdProperty);
        set => SetValue(LocalizationTextIdProperty, value);
    }

    public TabHeader()
    {
        InitializeComponent();
    }
}
