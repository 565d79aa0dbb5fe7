/*
 * Asks RemoteControlReceiver to click a control found by view, optional sub-view and name.
 */
namespace RalmeNex.MessageBus.Messages
{
	public class RemoteControlClickRequested
	{
		public string View { get; set; }

		public string SubView { get; set; }

		public string Control { get; set; }
	}
}
