// Stand-in for the Facebook SDK's namespace Facebook: the request method and the callback types.
namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST
	}

	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isGameShown);

	public delegate void FacebookDelegate(FBResult result);
}
