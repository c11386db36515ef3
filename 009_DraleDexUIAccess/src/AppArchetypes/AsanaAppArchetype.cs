using Interop.UIAutomationClient;
using NLog;
using static DraleDex.Common.Constants;

namespace DraleDex.UIAccess.AppArchetypes
{
	/// <summary>
	/// Archetype for the Asana desktop client (task names, descriptions and comments are writable edit fields).
	/// </summary>
	internal class AsanaAppArchetype : BaseAppArchetype
	{
		public override SupportedProcess ApplicationType => SupportedProcess.Asana;
		protected override Logger Logger => LogManager.GetCurrentClassLogger();

		public AsanaAppArchetype(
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
			if ((element != null) && this.isEdit(element) && this.isElementWritable(element))
			{
				_focusedElement = element;
				this.SetWindowElement();
				this.RegisterListeners();

				this._fullText = this.GetAllText();
				this.Logger.Trace($"HandleElement - Supported Asana Element - FullText Length = {this._fullText.Length}");

				this.CheckWindowState();

				var elementHash = this.GetElementRuntimeId(element);

				this.ApplicationChangedNotification(true, elementHash);
			}
			else
			{
				this.Logger.Trace("HandleElement - UnSupported Asana Element");
				this.ApplicationChangedNotification(false, "");
			}
		}

		public override void RegisterListeners()
		{
			this.RegisterWinHookWindowMoveListener();
			this.RegisterTextChangeListener();
			this.RegisterWinHookScrollListener();
			this.RegisterUiaWindowListener();
			this.RegisterTextSelectionChangedListener();
		}
	}
}
