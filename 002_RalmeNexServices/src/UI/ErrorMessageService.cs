/*
 * Stores an error's text in LastMessage first, because the message box then blocks until it is
 * closed.
 */
using System.Windows.Forms;

namespace RalmeNex.UI
{
	public static class ErrorMessageService
	{
		public static string LastMessage { get; set; }

		public static void Show(string message)
		{
			LastMessage = message;
			MessageBox.Show(message, "RalmeNex", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
