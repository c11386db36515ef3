/*
 * Locates document-type elements around a given UI Automation element and tells whether an element
 * is a document. TryFindDocument searches downward on the worker thread for a document with the
 * same class name. FindParentDocument and FindOuterPaneOrDocument walk upward with a supplied tree
 * walker. FindDocumentSibling looks sideways through a document-only view. Every method turns UI
 * Automation exceptions, such as those from an element that no longer exists, into false or null.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Model;
using NLog;
using System;
using System.Threading;

namespace DraleDex.UIAccess.Helpers;

/// <summary>
///     Utility class with some document helpers.
/// </summary>
internal static class DocumentHelper
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Any exception while reading the control type counts as "not a document".
    /// </summary>
    internal static bool IsDocument(IUIAutomationElement element)
    {
        try
        {
            return element.CurrentControlType == UIA_ControlTypeIds.UIA_DocumentControlTypeId;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Searches the element and its whole subtree through the worker thread for a document with the
    /// element's class name. It returns null if nothing matches or a call throws.
    /// </summary>
    internal static IUIAutomationElement TryFindDocument(IUIAutomationElement element,
        AutomationComponents automationComponents, CancellationToken cancellationToken = default)
    {
        IUIAutomationElement returnElement = null;

        automationComponents.WorkerThread.ExecuteSync(() =>
        {
            try
            {
                var uiaDocumentControlType = automationComponents.Automation.CreatePropertyCondition(
                    UIA_PropertyIds.UIA_ControlTypePropertyId,
                    UIA_ControlTypeIds.UIA_DocumentControlTypeId);

                // Matching the class name keeps the result to documents of the same framework as
                // the starting element.
                var frameworkCondition = automationComponents.Automation.CreatePropertyCondition(
                    UIA_PropertyIds.UIA_ClassNamePropertyId, element.CurrentClassName);

                var condition = automationComponents.Automation.CreateAndCondition(uiaDocumentControlType, frameworkCondition);                
                // TreeScope_Subtree includes the element itself, so a document element can return
                // itself.
                var document = element.FindFirst(TreeScope.TreeScope_Subtree, condition);

                if (element != null)
                {
                    returnElement = document;
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Exception in TryFindDocument - element may have become stale");
            }
        });

        return returnElement;
    }

    /// <summary>
    /// Walks up from the element itself until a document is found. It returns null when the walk
    /// passes the root or a call throws.
    /// </summary>
    internal static IUIAutomationElement FindParentDocument(IUIAutomationElement element,
        IUIAutomationTreeWalker treeWalker)
    {
        try
        {
            var parentElement = element;
            // The element is tested before any parent, so a document input is returned unchanged.
            while (parentElement != null &&
                   parentElement.CurrentControlType != UIA_ControlTypeIds.UIA_DocumentControlTypeId)
            {
                parentElement = treeWalker.GetParentElement(parentElement);
            }

            return parentElement;
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Exception in FindParentDocument - element may have become stale");
            return null;
        }
    }

    /// <summary>
    /// Like FindParentDocument, but also stops at the first ancestor, or the element itself, whose
    /// AutomationId equals paneAutomationId. The comparison is ordinal and case-sensitive.
    /// </summary>
    internal static IUIAutomationElement FindOuterPaneOrDocument(IUIAutomationElement element, IUIAutomationTreeWalker treeWalker, string paneAutomationId)
    {
        try
        {
            var parentElement = element;
            while (parentElement != null &&
                   parentElement.CurrentControlType != UIA_ControlTypeIds.UIA_DocumentControlTypeId &&
                   !string.Equals(parentElement.CurrentAutomationId, paneAutomationId))
            {
                parentElement = treeWalker.GetParentElement(parentElement);
            }

            return parentElement;
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Exception in FindOuterPaneOrDocument - element may have become stale");
            return null;
        }
    }

    /// <summary>
    /// Returns the next element that a document-only view of the tree places as a sibling after the
    /// element, or null if there is none or a call throws.
    /// </summary>
    internal static IUIAutomationElement FindDocumentSibling(IUIAutomationElement element, IUIAutomation automation)
    {
        try
        {
            var condition = automation.CreatePropertyCondition(
                UIA_PropertyIds.UIA_ControlTypePropertyId,
                UIA_ControlTypeIds.UIA_DocumentControlTypeId);

            // A walker built on a condition shows only matching elements, so non-document elements
            // between the two are skipped.
            var walker = automation.CreateTreeWalker(condition);
            return walker.GetNextSiblingElement(element);
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Exception in FindDocumentSibling - element may have become stale");
            return null;
        }
    }
}
