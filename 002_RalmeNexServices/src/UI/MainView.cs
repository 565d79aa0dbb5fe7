/*
 * The empty main window; its Name, MainView, is what remote requests use to find it.
 */
using System.Windows.Forms;

namespace RalmeNex.UI
{
	public class MainView : Form
	{
		public MainView()
		{
			Name = "MainView";
			Text = "RalmeNex";
		}
	}
}
