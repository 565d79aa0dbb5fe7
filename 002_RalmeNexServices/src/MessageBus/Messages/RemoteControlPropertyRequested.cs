/*
 * Asks RemoteControlReceiver for one property of a control, located as for a click.
 */
namespace RalmeNex.MessageBus.Messages
{
	public class RemoteControlPropertyRequested
	{
		public string View { get; set; }

		public string SubView { get; set; }

		public string Control { get; set; }

		public string Property { get; set; }
	}
}
