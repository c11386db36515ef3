/*
 * Connects the shared archetype machinery to WhatsApp's message input box. HandleElement accepts
 * only an edit element with automation id "InputBarTextBox", sets up the window and listeners, and
 * caches the full text before reporting the element as supported. The window element is the
 * ancestor with class name ApplicationFrameWindow, looked up on the automation worker thread, and
 * scrolling is tracked through a UIA scroll listener instead of the WinHook one used by the other
 * archetypes here.
 */
using System.Diagnostics;
using Interop.UIAutomationClient;
using NLog;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;

namespace DraleDex.UIAccess.AppArchetypes
{
	internal class WhatsappArchetype : BaseAppArchetype
	{
		public override SupportedProcess ApplicationType => SupportedProcess.WhatsApp;
		protected override Logger Logger => LogManager.GetCurrentClassLogger();

		public WhatsappArchetype(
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
			// The automation id match is case-insensitive; any other edit element in the app is
			// reported as unsupported.
			if (element != null && this.isEdit(element) && this.GetElementAutomationId(element).Equals("InputBarTextBox", StringComparison.OrdinalIgnoreCase))
			{
				_focusedElement = element;
				this.SetWindowElement();
				this.RegisterListeners();

				this._fullText = this.GetAllText();
				this.Logger.Trace($"HandleElement - Supported WhatsApp Elemenet - FullText Length = {this._fullText.Length}");

				this.CheckWindowState();

				var elementHash = this.GetElementRuntimeId(element);

				this.ApplicationChangedNotification(true, elementHash);
			}
			else
			{
				this.Logger.Trace("HandleElement - UnSupported Outlook365 Element");
				this.ApplicationChangedNotification(false, "");
			}
		}

		public override void RegisterListeners()
		{
			this.RegisterWinHookWindowMoveListener();
			this.RegisterTextChangeListener();
			// Scrolling is tracked through the UIA scroll listener rather than the WinHook scroll
			// listener used in the other archetypes.
			this.RegisterUiaScrollListener(true);
			this.RegisterUiaWindowListener();
			this.RegisterTextSelectionChangedListener();
		}

		public override void SetWindowElement()
		{
			this.AutomationAction().WorkerThread.ExecuteSync(() =>
			{
				// Runs synchronously on the worker thread and stores the window element found by
				// class name ApplicationFrameWindow through the tree walker, starting from the
				// current element.
				this._windowElement = this.GetCurrentElement().GetWindowElementByClassName(this.AutomationAction().TreeWalker, "ApplicationFrameWindow");
			});
		}
	}
}
