// Stand-in for Nancy.Hosting.Self's UrlReservations (stubs/Nancy): the setting is kept and needs nothing here.
namespace Nancy.Hosting.Self
{
	public class UrlReservations
	{
		public bool CreateAutomatically { get; set; }
	}
}
