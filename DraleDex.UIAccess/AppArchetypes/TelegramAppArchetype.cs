/*
 * Connects the shared archetype machinery to the Telegram desktop client: any non-null edit
 * element is accepted, its window and listeners are set up, and its full text is cached before the
 * change is reported.
 */
using System.Diagnostics;
using Interop.UIAutomationClient;
using NLog;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;

namespace DraleDex.UIAccess.AppArchetypes
{
	/// <summary>
	/// Archetype for the Telegram desktop client.
	/// </summary>
	internal class TelegramAppArchetype : BaseAppArchetype
	{
		public override SupportedProcess ApplicationType => SupportedProcess.Telegram;
		protected override Logger Logger => LogManager.GetCurrentClassLogger();

		public TelegramAppArchetype(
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
			// Any edit element qualifies; no automation id or name is checked.
			if ((element != null) && this.isEdit(element))
			{
				_focusedElement = element;
				this.SetWindowElement();
				this.RegisterListeners();

				this._fullText = this.GetAllText();
				// The cached full text is read after the listeners are registered.
				this.Logger.Trace($"HandleElement - Supported {this.ApplicationType} Elemenet - FullText Length = {this._fullText.Length}");

				this.CheckWindowState();

				var elementHash = this.GetElementRuntimeId(element);

				// Unlike the Slack archetype, this path does not set an initial text element
				// position before notifying.
				this.ApplicationChangedNotification(true, elementHash);
			}
			else
			{
				this.Logger.Trace($"HandleElement - UnSupported {this.ApplicationType} Element");
				this.ApplicationChangedNotification(false, "");
			}
		}

		public override void RegisterListeners()
		{
			// Scrolling is tracked through the WinHook listener, and no UIA window-close listener
			// is registered.
			this.RegisterWinHookWindowMoveListener();
			this.RegisterTextChangeListener();
			this.RegisterWinHookScrollListener();
			this.RegisterUiaWindowListener();
			this.RegisterTextSelectionChangedListener();
		}

	}
}
