/*
 * Walks and searches the UI Automation tree around a given element and turns element bounds into
 * position rectangles. Ancestor lookups start at the element itself and climb with the caller's
 * tree walker until a control type, class name, aria role or automation id matches. If no element
 * matches, they fall back to the starting element. Descendant searches build property conditions
 * and run FindAll or FindFirst inside the worker thread's ExecuteSync, and the callback stores its
 * result in a local variable. Most methods catch every exception and return an empty rectangle, an
 * empty string, null or the last element reached.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DraleDex.UIAccess.Helpers
{
    internal static class ElementHelper
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns a parameterless PositionRectangle instead of throwing when the bounds cannot be
        /// read, so callers must treat that value as no position.
        /// </summary>
        internal static PositionRectangle GetBoundingRectangle(IUIAutomationElement element)
        {
            try
            {
                return RectangleHelper.ToPositionRectangle(element.CurrentBoundingRectangle);
            }
            catch (Exception e)
            {
                Logger.Trace(e, "Exception in GetBoundingRectangle - element may have become stale");
                return new PositionRectangle();
            }
        }

        /// <summary>
        /// Narrows the reading pane's rectangle. It starts 30 down with 30 removed from the height,
        /// then moves the top and shrinks the height using the send button, header and tabs, for
        /// whichever of them are present. Example: pane Y 100, height 800; send button Y 850,
        /// height 32; header height 40; tabs height 20 give Y 170 and height 678.
        /// </summary>
        internal static PositionRectangle GetOutlook365BoundingRectangle(IUIAutomationElement readingPane,
            IUIAutomationElement headerElement, IUIAutomationElement tabsElement, IUIAutomationElement sendButton)
        {
            try
            {
                var pr = RectangleHelper.ToPositionRectangle(readingPane.CurrentBoundingRectangle);
                var yPos = pr.Y + 30;
                var yHeightDiff = 30;
                if (sendButton != null)
                {
                    // The button counts as inline when its top lies below the pane's bottom minus
                    // twice its height. With 100 + 800 - 64 the cut-off is 836, so Y 850 is inline
                    // and only the height shrinks (yHeightDiff 62, yPos stays 130). Otherwise the
                    // top also moves down by the button height.
                    if (RectangleHelper.ToPositionRectangle(sendButton.CurrentBoundingRectangle).Y >
                        pr.Y + pr.Height - (2 * RectangleHelper.ToPositionRectangle(sendButton.CurrentBoundingRectangle).Height))
                    {
                        // Is inline
                        yHeightDiff += RectangleHelper.ToPositionRectangle(sendButton.CurrentBoundingRectangle).Height;
                    }
                    else
                    {
                        // Is normal
                        yPos += RectangleHelper.ToPositionRectangle(sendButton.CurrentBoundingRectangle).Height;
                        yHeightDiff += RectangleHelper.ToPositionRectangle(sendButton.CurrentBoundingRectangle).Height;
                    }
                }

                // The header height moves the top down and shrinks the height by the same amount.
                // In the example, yPos becomes 170 and yHeightDiff becomes 102.
                if (headerElement != null)
                {
                    yPos += RectangleHelper.ToPositionRectangle(headerElement.CurrentBoundingRectangle).Height;
                    yHeightDiff += RectangleHelper.ToPositionRectangle(headerElement.CurrentBoundingRectangle).Height;
                }

                pr.Y = yPos;
                // Tabs only reduce the height and never move the top. The compound assignment
                // subtracts the sum, so 800 - (20 + 102) = 678.
                if (tabsElement != null)
                {
                    pr.Height -= RectangleHelper.ToPositionRectangle(tabsElement.CurrentBoundingRectangle).Height +
                                 yHeightDiff;
                }
                else
                {
                    pr.Height -= yHeightDiff;
                }

                return pr;
            }
            catch (Exception e)
            {
                Logger.Trace(e, "Exception in GetOutlook365BoundingRectangle - element may have become stale");
                return new PositionRectangle();
            }
        }

        /// <summary>
        /// Fits the vertical span between two elements into the given rectangle and keeps its other
        /// values. The top sits 10 below the top element's bottom edge, and the bottom sits 15
        /// above the bottom element's bottom edge. Example: a top element at Y 50 with height 30
        /// and a bottom element at Y 700 with height 40 give Y 90 and height 740 - 90 - 15 = 635.
        /// </summary>
        internal static PositionRectangle GetOutlook365BoundingRectangle(PositionRectangle newPosition,
            IUIAutomationElement topElement, IUIAutomationElement bottomElement)
        {
            try
            {
                var yTop = RectangleHelper.ToPositionRectangle(topElement.CurrentBoundingRectangle).Y +
                           RectangleHelper.ToPositionRectangle(topElement.CurrentBoundingRectangle).Height;
                var yBottom = RectangleHelper.ToPositionRectangle(bottomElement.CurrentBoundingRectangle).Y +
                              RectangleHelper.ToPositionRectangle(bottomElement.CurrentBoundingRectangle).Height;
                var pr = newPosition;
                pr.Y = yTop + 10;
                pr.Height = yBottom - pr.Y - 15;
                return pr;
            }
            catch (Exception e)
            {
                Logger.Trace(e, "Exception in GetOutlook365BoundingRectangle - element may have become stale");
                // Every element read happens before pr is changed, so on failure the input
                // rectangle comes back without adjustment.
                return newPosition;
            }
        }

        /// <summary>
        /// Looks up the element's owning process and returns the automation element for that
        /// process's main window. Any failure, including a process whose main window handle is
        /// zero, ends in the generic exception below rather than a null result.
        /// </summary>
        internal static IUIAutomationElement GetParentElementByProcess(AutomationAction automation,
            IUIAutomationElement element)
        {
            try
            {
                var elemProcess = Process.GetProcessById(element.CurrentProcessId);
                if (elemProcess.MainWindowHandle != IntPtr.Zero)
                {
                    // The delegate is invoked only after a window handle is known, to get the
                    // automation object that converts the handle.
                    var automationComponents = automation();
                    return automationComponents.Automation.ElementFromHandle(elemProcess.MainWindowHandle);
                }
            }
            catch
            {
                // ignored
            }

            throw new Exception("Not able to get parent");
        }

        /// <summary>
        /// Climbs from the element itself to the nearest window. At the root the walker yields
        /// null, and the starting element is returned. If a read throws during the walk, the last
        /// element reached is returned even though it is not a window, so callers cannot rely on
        /// the control type.
        /// </summary>
        internal static IUIAutomationElement GetWindowElement(IUIAutomationElement element,
            IUIAutomationTreeWalker treeWalker)
        {
            var currentElement = element;
            try
            {
                while (currentElement != null && !currentElement.CurrentControlType.Equals(AutomationConstants.UIA_WindowControlTypeId))
                {
                    currentElement = treeWalker.GetParentElement(currentElement);
                }
            }
            catch
            {
                // ignored
            }

            return currentElement ?? element;
        }

        /// <summary>
        /// Same walk as GetWindowElement, but it stops at the first pane, which may be the element
        /// itself. The same null and exception fallbacks apply.
        /// </summary>
        internal static IUIAutomationElement GetPaneElement(IUIAutomationElement element,
            IUIAutomationTreeWalker treeWalker)
        {
            var currentElement = element;
            try
            {
                while (currentElement != null && !currentElement.CurrentControlType.Equals(AutomationConstants.UIA_PaneControlTypeId))
                {
                    currentElement = treeWalker.GetParentElement(currentElement);
                }
            }
            catch
            {
                // ignored
            }

            return currentElement ?? element;
        }

        /// <summary>
        /// Same ancestor walk and fallbacks, stopping at the first list control.
        /// </summary>
        internal static IUIAutomationElement GetListElement(IUIAutomationElement element,
            IUIAutomationTreeWalker treeWalker)
        {
            var currentElement = element;
            try
            {
                while (currentElement != null && !currentElement.CurrentControlType.Equals(AutomationConstants.UIA_ListControlTypeId))
                {
                    currentElement = treeWalker.GetParentElement(currentElement);
                }
            }
            catch
            {
                // ignored
            }

            return currentElement ?? element;
        }

        /// <summary>
        /// Stops only at an element that is a custom control and also has the given aria role,
        /// compared ignoring case. A custom control with another role, or the role on a non-custom
        /// control, keeps the walk going.
        /// </summary>
        internal static IUIAutomationElement GetTabPanel(IUIAutomationElement element,
            IUIAutomationTreeWalker treeWalker, string ariaRole = "tabPanel")
        {
            var currentElement = element;
            try
            {
                while (currentElement != null && (!currentElement.CurrentControlType.Equals(UIA_ControlTypeIds.UIA_CustomControlTypeId) ||
                                                  !currentElement.CurrentAriaRole.Equals(ariaRole,
                                                      StringComparison.OrdinalIgnoreCase)))
                {
                    currentElement = treeWalker.GetParentElement(currentElement);
                }
            }
            catch
            {
                // ignored
            }

            return currentElement ?? element;
        }

        /// <summary>
        /// The loop condition here stops at the first element that is either a custom control or
        /// has the aria role presentation, compared ordinally and case-sensitively, whichever comes
        /// first.
        /// </summary>
        internal static IUIAutomationElement GetSlackSurroundingElement(IUIAutomationElement element,
            IUIAutomationTreeWalker treeWalker)
        {
            var currentElement = element;
            try
            {
                while (currentElement != null && (!currentElement.CurrentControlType.Equals(UIA_ControlTypeIds.UIA_CustomControlTypeId) &&
                                                  !currentElement.CurrentAriaRole.Equals("presentation")))
                {
                    currentElement = treeWalker.GetParentElement(currentElement);
                }
            }
            catch
            {
                // ignored
            }

            return currentElement ?? element;
        }

        /// <summary>
        /// Extension form of the window walk that also requires the class name to equal className,
        /// ignoring case. A window with another class is passed over, and its ancestors are
        /// checked.
        /// </summary>
        internal static IUIAutomationElement GetWindowElementByClassName(this IUIAutomationElement element,
            IUIAutomationTreeWalker treeWalker, string className)
        {
            var currentElement = element;
            try
            {
                while (currentElement != null && (!currentElement.CurrentControlType.Equals(AutomationConstants.UIA_WindowControlTypeId) ||
                                                  !currentElement.CurrentClassName.Equals(className,
                                                      StringComparison.OrdinalIgnoreCase)))
                {
                    currentElement = treeWalker.GetParentElement(currentElement);
                }
            }
            catch
            {
                // ignored
            }

            return currentElement ?? element;
        }

        /// <summary>
        /// Pane counterpart of GetWindowElementByClassName, with the same case-insensitive class
        /// match and the same fallbacks.
        /// </summary>
        internal static IUIAutomationElement GetPaneElementByClassName(this IUIAutomationElement element,
            IUIAutomationTreeWalker treeWalker, string className)
        {
            var currentElement = element;
            try
            {
                while (currentElement != null && (!currentElement.CurrentControlType.Equals(AutomationConstants.UIA_PaneControlTypeId) ||
                                                  !currentElement.CurrentClassName.Equals(className,
                                                      StringComparison.OrdinalIgnoreCase)))
                {
                    currentElement = treeWalker.GetParentElement(currentElement);
                }
            }
            catch
            {
                // ignored
            }

            return currentElement ?? element;
        }

        /// <summary>
        /// Single-step parent lookup that logs and returns null on failure. The walker also returns
        /// null at the root, so callers cannot tell the two cases apart.
        /// </summary>
        internal static IUIAutomationElement GetParentElement(IUIAutomationTreeWalker treeWalker,
            IUIAutomationElement element)
        {
            try
            {
                return treeWalker.GetParentElement(element);
            }
            catch (Exception e)
            {
                Logger.Trace(e, "Exception in GetParentElement - element may have become stale");
                return null;
            }
        }

        /// <summary>
        /// Searches all descendants, not only direct children, for elements of the given control
        /// type and returns one match or null. A null starting element returns null without
        /// touching the worker thread.
        /// </summary>
        internal static IUIAutomationElement GetFirstChildElement(IUIAutomationElement element,
            AutomationComponents automationComponents, int uiaControlTypeId, string uiaName = "",
            string uiaAutomationId = "", bool checkIsOnScreen = false, string automationIdContains = "")
        {
            IUIAutomationElement returnElement = null;
            if (element == null)
            {
                return returnElement;
            }

            // returnElement is assigned inside the callback and read after ExecuteSync returns.
            // Any exception in the callback leaves it null.
            automationComponents.WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    IUIAutomationCondition combinedCondition = null;
                    var controlTypePropertyCondition =
                        automationComponents.Automation.CreatePropertyCondition(
                            UIA_PropertyIds.UIA_ControlTypePropertyId, uiaControlTypeId);
                    // Only one extra condition is combined with the control type. A name takes
                    // precedence over an automation id, which takes precedence over the on-screen
                    // check, so passing uiaName means uiaAutomationId and checkIsOnScreen are
                    // ignored.
                    if (!string.IsNullOrEmpty(uiaName))
                    {
                        var namePropertyCondition =
                            automationComponents.Automation.CreatePropertyCondition(
                                UIA_PropertyIds.UIA_NamePropertyId, uiaName);
                        combinedCondition = automationComponents.Automation.CreateAndCondition(controlTypePropertyCondition,
                            namePropertyCondition);
                    }
                    else if (!string.IsNullOrEmpty(uiaAutomationId))
                    {
                        var autoIdPropertyCondition =
                            automationComponents.Automation.CreatePropertyCondition(
                                UIA_PropertyIds.UIA_AutomationIdPropertyId, uiaAutomationId);
                        combinedCondition = automationComponents.Automation.CreateAndCondition(controlTypePropertyCondition,
                            autoIdPropertyCondition);
                    }
                    else if (checkIsOnScreen)
                    {
                        // Requiring IsOffscreen to be false keeps only elements that UI Automation
                        // reports as on screen.
                        var autoIdPropertyCondition =
                            automationComponents.Automation.CreatePropertyCondition(
                                UIA_PropertyIds.UIA_IsOffscreenPropertyId, false);
                        combinedCondition = automationComponents.Automation.CreateAndCondition(controlTypePropertyCondition,
                            autoIdPropertyCondition);
                    }

                    // combinedCondition stays null when no optional filter is set, so the control
                    // type alone is used.
                    var elementCollection = element.FindAll(TreeScope.TreeScope_Descendants,
                        combinedCondition ?? controlTypePropertyCondition);

                    // automationIdContains is applied after the search as a case-sensitive
                    // substring match. The first element in collection order that contains it
                    // wins, and if none contains it the result is null.
                    if (!string.IsNullOrEmpty(automationIdContains))
                    {
                        for (var j = 0; j < elementCollection.Length; j++)
                        {
                            var currentElement = elementCollection.GetElement(j);
                            if (currentElement.CurrentAutomationId.Contains(automationIdContains))
                            {
                                returnElement = currentElement;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without that filter, the first element in the collection's order is
                        // returned.
                        if (elementCollection.Length > 0)
                        {
                            returnElement = elementCollection.GetElement(0);
                        }
                    }
                }
                catch
                {
                    // ignore
                }

                return;
            }, false);
            return returnElement;
        }

        /// <summary>
        /// Returns the first descendant of the control type whose class name contains className,
        /// matched case-sensitively. With the default empty className every class name matches, so
        /// the first element of that type is returned.
        /// </summary>
        internal static IUIAutomationElement GetFirstChildElementByPartialClassName(IUIAutomationElement element,
            AutomationComponents automationComponents, int uiaControlTypeId, string className = "")
        {
            IUIAutomationElement returnElement = null;
            if (element == null)
            {
                return returnElement;
            }

            automationComponents.WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var controlTypePropertyCondition =
                        automationComponents.Automation.CreatePropertyCondition(
                            UIA_PropertyIds.UIA_ControlTypePropertyId, uiaControlTypeId);

                    var elementCollection = element.FindAll(TreeScope.TreeScope_Descendants,
                        controlTypePropertyCondition);
                    for (var j = 0; j < elementCollection.Length; j++)
                    {
                        var currentElement = elementCollection.GetElement(j);
                        if (currentElement.CurrentClassName.Contains(className))
                        {
                            returnElement = currentElement;
                            break;
                        }
                    }
                }
                catch
                {
                    // ignore
                }

                return;
            }, false);
            return returnElement;
        }

        /// <summary>
        /// Selects the parent element of the provided element, if the automationId of the parent is contained in "groupsToFind"
        /// </summary>
        /// <param name="element">The element, from which you want to find the parent</param>
        /// <param name="treeWalker">The Tree walker object</param>
        /// <param name="groupsToFind">The list of AutomationIds to check</param>
        /// <returns>The parent element</returns>
        internal static IUIAutomationElement GetGroupElement(IUIAutomationElement element,
            IUIAutomationTreeWalker treeWalker, List<string> groupsToFind)
        {
            var currentElement = element;
            try
            {
                // The walk starts at element itself, so element is returned when it is already a
                // group with a listed automation id. List matching is exact and case-sensitive,
                // and if no ancestor qualifies the starting element comes back.
                while (currentElement != null && (!currentElement.CurrentControlType.Equals(AutomationConstants.UIA_GroupControlTypeId) ||
                                                  !groupsToFind.Contains(currentElement.CurrentAutomationId)))
                {
                    currentElement = treeWalker.GetParentElement(currentElement);
                }
            }
            catch
            {
                // ignored
            }

            return currentElement ?? element;
        }

        /// <summary>
        /// Reports whether the element or any ancestor has a class name listed in ClassesToSkip. An
        /// exception while reading a class or a parent stops the walk and yields false, even if a
        /// higher ancestor would have matched.
        /// </summary>
        internal static bool ContainsClassToSkip(this IUIAutomationElement element, IUIAutomationTreeWalker treeWalker)
        {
            var currentElement = element;

            try
            {
                while (currentElement != null)
                {
                    if (AutomationConstants.ClassesToSkip.Contains(currentElement.CurrentClassName))
                    {
                        return true;
                    }

                    currentElement = treeWalker.GetParentElement(currentElement);
                }
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Finds the first descendant edit control whose class name equals className exactly and
        /// returns it only while it has keyboard focus. A null parent returns null.
        /// </summary>
        internal static IUIAutomationElement GetFocusedEditElementByClassName(IUIAutomationElement parentElement,
            AutomationComponents automationComponents, string className)
        {
            if (parentElement == null)
            {
                return null;
            }

            IUIAutomationElement returnElement = null;
            automationComponents.WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var controlTypePropertyCondition =
                        automationComponents.Automation.CreatePropertyCondition(
                            UIA_PropertyIds.UIA_ControlTypePropertyId, AutomationConstants.UIA_EditControlTypeId);
                    var classNameCondition =
                        automationComponents.Automation.CreatePropertyCondition(
                            UIA_PropertyIds.UIA_ClassNamePropertyId, className);
                    var combinedCondition = automationComponents.Automation.CreateAndCondition(controlTypePropertyCondition,
                        classNameCondition);
                    var focusedElement = parentElement.FindFirst(TreeScope.TreeScope_Descendants, combinedCondition);
                    // Only the first match is checked. If it lacks focus the result is null, even
                    // when another edit with the same class is focused. CurrentHasKeyboardFocus is
                    // an integer, so any nonzero value means focused.
                    if (focusedElement != null && focusedElement.CurrentHasKeyboardFocus != 0)
                    {
                        returnElement = focusedElement;
                    }
                }
                catch
                {
                    // ignored
                }

                return;
            }, false);
            return returnElement;
        }

        /// <summary>
        /// A null element and a failing read both give an empty string.
        /// </summary>
        internal static string GetAutomationId(this IUIAutomationElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }

            try
            {
                return element.CurrentAutomationId;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the name through the generic property getter and converts it to text. Any
        /// exception is logged at trace level and yields an empty string.
        /// </summary>
        internal static string GetElementName(this IUIAutomationElement element)
        {
            try
            {
                return element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_NamePropertyId).ToString() ?? string.Empty;
            }
            catch (Exception e)
            {
                Logger.Trace(e, "Exception in GetElementName - element may have become stale");
                return string.Empty;
            }
        }
    }
}
