// Stand-in for Nancy.Hosting.Self's HostConfiguration (stubs/Nancy); HttpListener needs no URL reservation here.
namespace Nancy.Hosting.Self
{
	public class HostConfiguration
	{
		public UrlReservations UrlReservations { get; } = new UrlReservations();
	}
}
