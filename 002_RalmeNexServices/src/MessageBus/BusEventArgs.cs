/*
 * Event arguments carrying one bus message, fixed at construction.
 */
using System;

namespace RalmeNex.MessageBus
{
	public class BusEventArgs<T> : EventArgs
	{
		public BusEventArgs(T message)
		{
			Message = message;
		}

		public T Message { get; }
	}
}
