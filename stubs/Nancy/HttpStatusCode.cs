// Stand-in for Nancy's HttpStatusCode (stubs/Nancy): any status casts to it; these are the ones RalmeNex and NancyHost set.
namespace Nancy
{
	public enum HttpStatusCode
	{
		OK = 200,
		NotFound = 404,
		InternalServerError = 500
	}
}
