/*
 * A Grid that reports itself to UI Automation clients through a custom peer exposing its
 * AutomationId and a fixed class name.
 */
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace DraleDex.View.FloatingWidget
{
    public class AutomationRectangle : Grid
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AutomationRectanglePeer(this);
        }
    }

    sealed class AutomationRectanglePeer : FrameworkElementAutomationPeer
    {
        public AutomationRectanglePeer(AutomationRectangle owner)
            : base(owner)
        {
        }

        protected override string GetAutomationIdCore()
        {
            // Returns the AutomationId attached to the owning grid.
            return AutomationProperties.GetAutomationId(Owner);
        }

        protected override string GetClassNameCore()
        {
            // Every instance reports this class name instead of its actual type.
            return "Rectangle";
        }
    }
}
