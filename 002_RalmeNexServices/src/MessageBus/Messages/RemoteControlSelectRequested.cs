/*
 * Asks RemoteControlReceiver to select Value in a list control; Identifier serves as the sub-view.
 */
namespace RalmeNex.MessageBus.Messages
{
	public class RemoteControlSelectRequested
	{
		public string Identifier { get; set; }

		public string View { get; set; }

		public string Control { get; set; }

		public string Value { get; set; }
	}
}
