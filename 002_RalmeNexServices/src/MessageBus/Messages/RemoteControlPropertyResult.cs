namespace RalmeNex.MessageBus.Messages
{
	public class RemoteControlPropertyResult
	{
		public object Result { get; set; }
	}
}
