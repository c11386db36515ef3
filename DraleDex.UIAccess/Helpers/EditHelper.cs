/*
 * Two guards for UI Automation elements: one tests whether an element's control type is edit, and
 * the other filters by a partial class name and an optional partial element name. Both return
 * false instead of throwing when the element cannot be read.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Common;
using System;

namespace DraleDex.UIAccess.Helpers
{
    internal static class EditHelper
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        internal static bool IsEdit(IUIAutomationElement element)
        {
            try
            {
                return element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ControlTypePropertyId).Equals(AutomationConstants.UIA_EditControlTypeId);
            }
            catch (Exception)
            {
                Logger.Debug("IsEdit - Element without ControlTypeId");
                return false;
            }
        }

        internal static bool IsAllowedElement(IUIAutomationElement element, string classNamePartial,
            string elementNamePartial = "")
        {
            try
            {
                // The class name must contain classNamePartial with case-sensitive ordinal
                // matching. The name check is skipped when elementNamePartial is empty; otherwise
                // it ignores case.
                return element.CurrentClassName.Contains(classNamePartial) && (string.IsNullOrEmpty(elementNamePartial) ||
                    element.CurrentName.Contains(elementNamePartial, StringComparison.CurrentCultureIgnoreCase));
            }
            catch
            {
                return false;
            }
        }
    }
}
