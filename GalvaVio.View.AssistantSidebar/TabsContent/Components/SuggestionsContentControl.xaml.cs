/*
 * Code-behind for a user control that exposes two bindable dependency properties, Display and
 * DisplayMode, for its XAML to use; the constructor only loads the markup.
 */
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.AssistantSidebar;
using System.Windows;
using System.Windows.Controls;

namespace GalvaVio.View.AssistantSidebar.TabsContent.Components
{
    public partial class SuggestionsContentControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so Display is null until something sets or binds it.
        /// </summary>
        public static readonly DependencyProperty DisplayProperty =
            DependencyProperty.Register(nameof(Display), typeof(SidebarSuggestionDisplay), typeof(SuggestionsContentControl));

        /// <summary>
        /// DisplayMode falls back to SuggestionDisplayMode.Suggestion when no value is set or
        /// bound.
        /// </summary>
        public static readonly DependencyProperty DisplayModeProperty =
            DependencyProperty.Register(nameof(DisplayMode), typeof(SuggestionDisplayMode), typeof(SuggestionsContentControl), new PropertyMetadata(SuggestionDisplayMode.Suggestion));

        public SidebarSuggestionDisplay Display
        {
            // Bindings and styles set the value through the dependency property, not through this
            // wrapper, so any extra logic belongs in property metadata.
            get => (SidebarSuggestionDisplay)GetValue(DisplayProperty);
            set => SetValue(DisplayProperty, value);
        }

        public SuggestionDisplayMode DisplayMode
        {
            get => (SuggestionDisplayMode)GetValue(DisplayModeProperty);
            set => SetValue(DisplayModeProperty, value);
        }

        public SuggestionsContentControl()
        {
            InitializeComponent();
        }
    }
}
