// Stand-in for the Facebook SDK's FB (the SDK and the network are not here): never logged in; a login
// reports that it was cancelled and every Graph call fails, each answer coming on the next frame.
using Facebook;
using UnityEngine;

public static class FB
{
	public static bool IsLoggedIn
	{
		get { return false; }
	}

	public static string UserId
	{
		get { return string.Empty; }
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse = null)
	{
		onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		Answer(callback, new FBResult("{\"is_logged_in\":false,\"cancelled\":true}", null));
	}

	public static void Logout()
	{
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback)
	{
		Answer(callback, new FBResult(string.Empty, "No network"));
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData)
	{
		API(query, method, callback);
	}

	// Posting needs a login, which never happens here, so nothing is shared.
	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference)
	{
	}

	private static void Answer(FacebookDelegate callback, FBResult result)
	{
		if (callback != null)
		{
			EngineLoop.NextFrame(delegate { callback(result); });
		}
	}
}
