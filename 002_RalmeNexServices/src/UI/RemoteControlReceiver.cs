/*
 * Carries out click, type, select and property requests from the bus on controls of open forms.
 * The constructor subscribes to the four request buses. Each handler passes its work to
 * OnViewThread, which queues it on the thread that owns mainView, where Find locates the control
 * by name. Failures become error messages, and a property request answers even when it fails.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace RalmeNex.UI
{
	public class RemoteControlReceiver
	{
		private readonly Form mainView;

		public RemoteControlReceiver(Form mainView)
		{
			this.mainView = mainView;
			Bus<RemoteControlClickRequested>.Instance.MessageRecieved += ClickRequested;
			Bus<RemoteControlTypeRequested>.Instance.MessageRecieved += TypeRequested;
			Bus<RemoteControlSelectRequested>.Instance.MessageRecieved += SelectRequested;
			Bus<RemoteControlPropertyRequested>.Instance.MessageRecieved += PropertyRequested;
		}

		/// <summary>
		/// Returns without waiting for the action, so the sender is not held up, and the controls
		/// are touched only on the thread that owns mainView.
		/// </summary>
		private void OnViewThread(Action action)
		{
			mainView.BeginInvoke(new Action(() =>
			{
				// Under Mono an exception of a BeginInvoke call never reaches Application.ThreadException.
				try
				{
					action();
				}
				catch(Exception ex)
				{
					ErrorMessageService.Show(ex.Message);
				}
			}));
		}

		/// <summary>
		/// Each non-null name is searched among all descendants of the previous match, and the
		/// first hit wins: TestView, Tools, Save finds the button inside the Tools panel. A missing
		/// form or name throws ArgumentException.
		/// </summary>
		private static Control Find(string view, string subView, string control)
		{
			Control target = Application.OpenForms[view] ?? throw new ArgumentException($"View {view} is not open");
			foreach(var name in new[] { subView, control }.Where(name => name != null))
			{
				target = target.Controls.Find(name, true).FirstOrDefault() ?? throw new ArgumentException($"{name} is not in {target.Name}");
			}

			return target;
		}

		private void ClickRequested(object sender, BusEventArgs<RemoteControlClickRequested> e)
		{
			OnViewThread(() =>
			{
				var control = Find(e.Message.View, e.Message.SubView, e.Message.Control);
				// Buttons are clicked through PerformClick; any other control gets its protected
				// OnClick invoked by reflection, which raises its Click event.
				if(control is IButtonControl button)
					button.PerformClick();
				else
					typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
			});
		}

		private void TypeRequested(object sender, BusEventArgs<RemoteControlTypeRequested> e)
		{
			OnViewThread(() => Find(e.Message.View, null, e.Message.Control).Text = e.Message.Input);
		}

		private void SelectRequested(object sender, BusEventArgs<RemoteControlSelectRequested> e)
		{
			OnViewThread(() =>
			{
				// ListBox and ComboBox both have these members, but no common type declares them.
				dynamic list = Find(e.Message.View, e.Message.Identifier, e.Message.Control);
				// FindStringExact gives -1 when nothing matches, which clears the selection.
				list.SelectedIndex = list.FindStringExact(e.Message.Value);
			});
		}

		private void PropertyRequested(object sender, BusEventArgs<RemoteControlPropertyRequested> e)
		{
			OnViewThread(() =>
			{
				object result = null;
				try
				{
					var target = Find(e.Message.View, e.Message.SubView, e.Message.Control);
					// A property name the type lacks gives null instead of an error.
					result = target.GetType().GetProperty(e.Message.Property)?.GetValue(target);
				}
				finally
				{
					// The route waits for exactly one answer, also when the view or control is not there.
					Bus<RemoteControlPropertyResult>.Instance.SendMessage(this, new RemoteControlPropertyResult { Request = e.Message, Result = result });
				}
			});
		}
	}
}
