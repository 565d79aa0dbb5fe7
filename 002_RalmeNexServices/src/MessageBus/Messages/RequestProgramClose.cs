/*
 * Empty bus message that ApplicationWrapper sends just before the process exits.
 */
namespace RalmeNex.MessageBus.Messages
{
	public class RequestProgramClose
	{
	}
}
