/*
 * Shapes the CHECK_TEXT message for the web editor; the attributes fix the JSON names.
 */
using Newtonsoft.Json;

namespace DraleDex.ViewModels.WebEditor.message
{
	public class CheckTextMessage
	{
		[JsonProperty("command")]
		public string? Command = "CHECK_TEXT";
		[JsonProperty("text")]
		public string? Text;
		[JsonProperty("isHTML")]
		public bool IsHtml;
		/// <summary>
		/// The shorter constructors leave this null, which Newtonsoft writes as null by default.
		/// </summary>
		[JsonProperty("trackingEvent")]
		public string? TrackingEvent;

		public CheckTextMessage(string text, bool isHTML, string trackingEvent)
		{
			Text = text;
			IsHtml = isHTML;
			TrackingEvent = trackingEvent;
		}

		public CheckTextMessage(string text, bool isHtml)
		{
			Text = text;
			IsHtml = isHtml;
		}

		public CheckTextMessage(string text)
		{
			Text = text;
			IsHtml = false;
		}
	}
}
