/*
 * Arranges tab headers in a vertical column at their desired heights and the full width, stacking
 * tabs from the top but pinning any tab item named SettingsTab to the bottom.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;

namespace DraleDex.ViewModels.HostApp.Components.Helpers;

public class PinnedTabPanel : TabPanel
{
    protected override Size ArrangeOverride(Size finalSize)
    {
        var regularTabs = new List<UIElement>();
        var pinnedTabs = new List<UIElement>();

        foreach (UIElement child in InternalChildren)
        {
            if (child is TabItem tab && tab.Name == "SettingsTab")
                pinnedTabs.Add(child);
            else
                regularTabs.Add(child);
        }

        double y = 0;
        foreach (var child in regularTabs)
        {
            double height = child.DesiredSize.Height;
            child.Arrange(new Rect(0, y, finalSize.Width, height));
            y += height;
        }

        // Walking the pinned tabs in reverse from the bottom edge keeps their original order; in a
        // panel 500 high, a single pinned tab 40 high lands at y 460.
        double yPinned = finalSize.Height;
        foreach (var child in pinnedTabs.Reverse<UIElement>())
        {
            double height = child.DesiredSize.Height;
            yPinned -= height;
            child.Arrange(new Rect(0, yPinned, finalSize.Width, height));
        }

        return finalSize;
    }
}
