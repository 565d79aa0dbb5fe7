/*
 * Answer to a property request, echoing the request, with null when nothing was found.
 */
namespace RalmeNex.MessageBus.Messages
{
	public class RemoteControlPropertyResult
	{
		public RemoteControlPropertyRequested Request { get; set; }

		public object Result { get; set; }
	}
}
