using Interop.UIAutomationClient;
using NLog;
using static DraleDex.Common.Constants;

namespace DraleDex.UIAccess.AppArchetypes
{
	/// <summary>
	/// Archetype for the Asana desktop client (task names, descriptions and comments are writable edit fields).
	/// </summary>
	internal class AsanaAppArchetype : TelegramAppArchetype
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
			// Handled as in Telegram, but only a writable edit field is supported.
			base.HandleElement((element != null) && this.isElementWritable(element) ? element : null);
		}
	}
}
