using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using System;
using System.Windows.Forms;

namespace RalmeNex.UI
{
	public static class ApplicationWrapper
	{
		private static Form mainView;

		public static void Run(Form view)
		{
			mainView = view;
			Application.ThreadException += (sender, e) => ErrorMessageService.Show(e.Exception.Message);
			new RemoteControlReceiver(view);
			Application.Run(view);
			Exit();
		}

		public static void Close()
		{
			mainView.BeginInvoke(new Action(() =>
			{
				// Application.Exit closes every window, an error's message box too, but the loop of
				// that message box goes on waiting, so the process is ended here.
				Application.Exit();
				Exit();
			}));
		}

		private static void Exit()
		{
			Bus<RequestProgramClose>.Instance.SendMessage(mainView, new RequestProgramClose());
			Environment.Exit(0);
		}
	}
}
