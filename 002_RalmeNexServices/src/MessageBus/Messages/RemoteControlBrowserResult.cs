/*
 * Bus message pairing a browser's result text with its user agent.
 */
namespace RalmeNex.MessageBus.Messages
{
	public class RemoteControlBrowserResult
	{
		public string Result { get; set; }

		public string UserAgent { get; set; }
	}
}
