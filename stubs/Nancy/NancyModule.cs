// Stand-in for Nancy's NancyModule (stubs/Nancy): the routes of a module, which NancyHost makes anew for each request.
namespace Nancy
{
	public abstract class NancyModule
	{
		public RouteBuilder Get { get; } = new RouteBuilder();

		public RouteBuilder Post { get; } = new RouteBuilder();

		public Request Request { get; set; }
	}
}
