/*
 * Connects the shared archetype machinery to Thunderbird's compose window. It accepts either the
 * subject edit field or any document element, in both cases only when the element is writable.
 * Text reads, positions and replacements go to the base implementation, which always works against
 * the document range rather than the range index the caller supplies. GetVisibleText reads the
 * live text on each call instead of using the cached _fullText.
 */
using System.Diagnostics;
using Interop.UIAutomationClient;
using NLog;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using DraleDex.UIAccess.Common;

namespace DraleDex.UIAccess.AppArchetypes
{
	/// <summary>
    /// Archetype for Thunderbird mail (subject field and writable message document).
    /// </summary>
    internal class ThunderbirdAppArchetype : BaseAppArchetype
	{
		public override SupportedProcess ApplicationType => SupportedProcess.ThunderBird;
		protected override Logger Logger => LogManager.GetCurrentClassLogger();

		public ThunderbirdAppArchetype(
			IUIAutomationElement element,
			FocusChanged onFocusChanged,
			PositionChanged onPositionChanged,
			ScrollChanged onScrollChanged,
			TextChanged onTextChanged,
			AutomationAction automationAction,
			WindowSizeChanged onWindowSizeChanged,
			TextSelectionChanged? onTextSelectionChanged = null)
			: base(element, onFocusChanged, onPositionChanged, onScrollChanged, onTextChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged)
		{
		}

		public override void HandleElement(IUIAutomationElement? element)
		{
			if (element != null)
			{
				// An edit element qualifies only with automation id "msgSubject"
				// (case-insensitive), while any document element qualifies; both still need the
				// writable check below.
				if ((this.isEdit(element) && this.GetElementAutomationId(element).Equals("msgSubject", StringComparison.OrdinalIgnoreCase)) || this.isDocument(element))
				{
					// Read-only documents and subject fields are rejected here, so message views
					// that cannot be edited are not handled.
					if (this.isElementWritable(element))
					{
						_focusedElement = element;
						this.SetWindowElement();
						this.RegisterListeners();

						this._fullText = this.GetAllText();
						this.Logger.Trace($"HandleElement - Supported thunderbird Elemenet - FullText  = {this._fullText.Length}");

						this.CheckWindowState();

						var elementHash = this.GetElementRuntimeId(element);

						this.ApplicationChangedNotification(true, elementHash);
						// The early return keeps a supported element from reaching the unsupported
						// notification below.
						return;
					}
				}
			}
			// Reached for a null element, a non-matching element or a non-writable one, each
			// reported as unsupported with an empty hash.
			this.ApplicationChangedNotification(false, "");
		}

		public override void RegisterListeners()
		{
			this.RegisterWinHookWindowMoveListener();
			this.RegisterTextChangeListener();
			this.RegisterWinHookScrollListener();
			this.RegisterUiaWindowListener();
			this.RegisterTextSelectionChangedListener();
		}

		public override string[] GetVisibleText()
		{
			// Reads the live document on every call instead of returning the _fullText cached by
			// HandleElement.
			return [this.GetAllText()];
		}

		public override List<DraleDex.UIAccess.Common.Model.PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
		{
			// The caller's range argument is ignored, and lookup always uses the document range
			// index.
			return base.GetOnScreenTextPosition(start, end, AutomationConstants.DocumentRangeIndex, phrase);
		}

		public override bool Replace(int start, int end, int range, string originalPhrase, string replacement)
		{
			// The caller's range argument is ignored, and replacement always targets the document
			// range index.
			return base.Replace(start, end, AutomationConstants.DocumentRangeIndex, originalPhrase, replacement);
		}

	}

}
