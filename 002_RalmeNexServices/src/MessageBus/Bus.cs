/*
 * One process-wide bus per message type; SendMessage runs its subscribers on the caller's thread
 * and does nothing when there are none.
 */
using System;

namespace RalmeNex.MessageBus
{
	public class Bus<T>
	{
		public static Bus<T> Instance { get; } = new Bus<T>();

		public event EventHandler<BusEventArgs<T>> MessageRecieved;

		public void SendMessage(object sender, T message)
		{
			MessageRecieved?.Invoke(sender, new BusEventArgs<T>(message));
		}
	}
}
