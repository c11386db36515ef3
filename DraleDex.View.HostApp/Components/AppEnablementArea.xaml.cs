/*
 * Gives each generated row of the apps list a UI Automation id built from its
 * SupportedApplication's display name, so automation can find each row. The ids are set again each
 * time the container generator reports that containers have been generated.
 */
using DraleDex.Common.Models;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace DraleDex.View.HostApp.Components
{
    public partial class AppEnablementArea : UserControl
    {
        public AppEnablementArea()
        {
            InitializeComponent();
            AppsControl.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
        }
        private void OnItemContainerGeneratorStatusChanged(object? sender, System.EventArgs e)
        {
            if (AppsControl.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;

            foreach (var item in AppsControl.Items)
            {
                if (item is SupportedApplication myItem)
                {
                    DependencyObject container = AppsControl.ItemContainerGenerator.ContainerFromItem(item);
                    if (container != null)
                    {
                        // For a DisplayName of "Notes", the id becomes "Notes Support".
                        AutomationProperties.SetAutomationId(container, $"{myItem.DisplayName} Support");
                    }
                }
            }
        }
    }
}
