// Stand-in for Nancy's RequestHeaders (stubs/Nancy): the one header that RalmeNex reads.
namespace Nancy
{
	public class RequestHeaders
	{
		public string UserAgent { get; set; }
	}
}
