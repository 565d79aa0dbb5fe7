/*
 * Asks RemoteControlReceiver to set a control's text to Input.
 */
namespace RalmeNex.MessageBus.Messages
{
	public class RemoteControlTypeRequested
	{
		public string View { get; set; }

		public string Control { get; set; }

		public string Input { get; set; }
	}
}
