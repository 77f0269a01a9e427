/*
 * Drives the Facebook SDK from startup to the first player data. Awake keeps one persistent
 * instance and starts FB.Init; SetInit, if a session already exists, calls OnLoggedIn, which sends
 * three independent requests: the profile, the player's own picture and the app's score list. The
 * profile and picture replies both go through checkIfUserDataReady, which raises OnGetUserData
 * once both have arrived. The score reply fills a shared static list sorted highest first and
 * caches friend pictures by user id. Screenshot sharing posts a PNG to the player's photos.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Facebook;

public class FacebookManager : MonoBehaviour {	

	private string meQueryString = "/v2.0/me?fields=id,first_name,friends.limit(100).fields(first_name,id,picture.width(128).height(128)),invitable_friends.limit(100).fields(first_name,id,picture.width(128).height(128))";
	private string workingQuearyString = "/me?fields=id,first_name,friends.limit(100).fields(first_name,id)";
	
	/// <summary>
	/// Set by the first Awake; any later copy of this component destroys its own game object.
	/// </summary>
	public static FacebookManager instance;
	
	enum LoadingState { WAITING_FOR_INIT, WAITING_FOR_INITIAL_PLAYER_DATA, DONE };	
	/// <summary>
	/// Moves to WAITING_FOR_INITIAL_PLAYER_DATA in OnLoggedIn and to DONE once name and picture are
	/// in, or straight to DONE when no session exists at init.
	/// </summary>
	private LoadingState loadingState;
	
	
	public delegate void OnGetUserDataHandler();
	public event OnGetUserDataHandler OnGetUserData;
	
	bool haveUserPicture = false;   //store whether we have resolved the initial user picture
	string myUserName;
	Texture userTexture;
	int myScore = 0;
	
	delegate void LoadPictureCallback(Texture texture);

	/// <summary>
	/// Static, so the profile, scores and picture cache outlive this instance and are shared by
	/// every instance.
	/// </summary>
	static Dictionary<string, string> profile = null;	
	static List<object> scores = null;	
	static Dictionary<string, Texture> friendImages = new Dictionary<string, Texture>();	

    void Awake () 
	{
		myScore = 0;
		
		if(instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}	
		else
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		
		// Stays disabled until SetInit runs, so per-frame callbacks do not run before the SDK is
		// ready.
		enabled = false;
		FB.Init( SetInit, OnHideUnity, null);
	}
    
	private void SetInit()
	{
		Util.Log("SetInit");
        
		// At this point you can check whether the user is already authenticated:
	    enabled = true; // "enabled" is a property inherited from MonoBehaviour
			
        if (FB.IsLoggedIn)
		{
			Util.Log("Already logged in");
	    	OnLoggedIn(); // Continue with Facebook SDK  
		} else 
		{
			loadingState = LoadingState.DONE;	
		}
	}
	   
	private void OnHideUnity(bool isGameShown)
    {    
		Util.Log ("OnHideUnity");
		// Setting timeScale to 0 stops scaled time while the SDK overlay covers the game; showing
		// it again restores the Blackboard default.
		if (!isGameShown) 
		{
	        // pause the game - we will need to hide
	        Time.timeScale = 0f;
	    } 
		else 
		{
	        // start the game back up - we're getting focus again
	        Time.timeScale = Blackboard.Instance.defaultTimeScale;
	    }
	}
	
	public void OnLoggedIn() 
	{
		Util.Log ("Logged in. ID: " + FB.UserId);
		
		loadingState = LoadingState.WAITING_FOR_INITIAL_PLAYER_DATA;		
		
		// The three requests below run concurrently and their replies can come in any order;
		// checkIfUserDataReady is what joins the first two.
		FB.API (workingQuearyString, HttpMethod.GET, APICallback);	
	    		
		LoadPictureAPI (Util.GetPictureURL ("me", 128, 128, null), MyPictureCallback);	    
	
		QueryScores();
	}
	
	void LoginCallback(FBResult result) 
	{
		Util.Log ("LoginCallback");
	  	if (FB.IsLoggedIn) 
		{
			OnLoggedIn();      
		}
	}	
		
	void QueryScores() 
	{
		FB.API ("/app/scores?fields=score,user.limit(20)", HttpMethod.GET, ScoresCallback);
	}	
		
	void APICallback(FBResult result) 
	{
		Util.Log ("APICallback");
		
		// On error it retries once with the longer meQueryString. An error on that reply is
		// logged and not sent again.
		if (result.Error != null)
		{
	    	Util.LogError(result.Error);	
	    	FB.API(meQueryString, HttpMethod.GET, delegate(FBResult retryResult) {
	    		if (retryResult.Error != null)
	    		{
	    			Util.LogError(retryResult.Error);
	    			return;
	    		}
	    		APICallback(retryResult);
	    	});
	    	return;
	  	}		
	  	
	  	profile = Util.DeserializeJSONProfile (result.Text);	  	
		// Throws if the reply has no first_name key; an empty name keeps checkIfUserDataReady from
		// firing.
		myUserName = profile["first_name"];			
		
	  	checkIfUserDataReady();
	}
	
	void MyPictureCallback (Texture texture) 
	{
		Util.Log ("MyPictureCallback");
		
		// A null texture makes it ask again with the same URL, and it keeps asking until a texture
		// arrives.
		if(texture == null) 
		{  
	        LoadPictureAPI(Util.GetPictureURL("me", 128, 128, null), MyPictureCallback);
		    return;
	  	}
		
		userTexture = texture;		
		haveUserPicture = true;		
		checkIfUserDataReady();
	}
	
	int getScoreFromEntry(object obj)
	{
		Dictionary<string,object> entry = (Dictionary<string,object>) obj;		
		// Works whether the score is a number from the JSON or the string written back by
		// ScoresCallback.
		return Convert.ToInt32(entry["score"]); 
	}
	
	
	void ScoresCallback(FBResult result)
	{
		Util.Log ("ScoresCallback");
		
		if (result.Error != null)
		{
	    	Util.LogError(result.Error);	
	    	return;
	  	}		
	  	
		// A new list is built on each reply, so earlier scores are dropped, not merged.
		scores = new List<object> ();		
		
		List<object> scoresList = Util.DeserializeScores (result.Text);
		
		foreach(object score in scoresList)
		{
			Dictionary<string,object> entry = (Dictionary<string,object>) score;
			Dictionary<string,object> user = (Dictionary<string,object>) entry["user"];
			
			string userId = (string) user["id"];	
							
			if(string.Equals(userId, FB.UserId))
			{	
				int scoreFromServer = getScoreFromEntry(entry);
				
				Util.Log("Local players score on server is " + scoreFromServer);
				
				// The local score replaces the server value only when it is higher; it is stored
				// back as a string.
				if(scoreFromServer < myScore)
				{
					Util.Log("Locally overriding with just acquired score: " + myScore);				
					scoreFromServer = myScore;					
				}
				
				entry["score"] = scoreFromServer.ToString();   //replace
			}
			
			
			scores.Add(score);
				
		  	// The key is checked again inside the callback because several downloads for the same
		  	// id may be in flight, and Dictionary.Add throws on a duplicate key.
		  	if(!friendImages.ContainsKey(userId))
		  	{				  
		    	LoadPictureAPI (Util.GetPictureURL (userId, 128, 128, null), delegate(Texture pictureTexture) 
		    	{	    	          
		      		if (pictureTexture != null && !friendImages.ContainsKey (userId))
		        		friendImages.Add (userId, pictureTexture);		   
		    	});
		  	}	
		}
		
		
		// sort the scores list, highest first.		
		scores.Sort(delegate(object firstObj, object secondObj) {			
			// Negating CompareTo reverses the order: for scores 5 and 9, 5.CompareTo(9) is -1,
			// negated to 1, so 9 comes first.
			return -getScoreFromEntry(firstObj).CompareTo (getScoreFromEntry(secondObj));		
		});
	}
	
	private void checkIfUserDataReady()
	{
		Util.Log ("checkIfUserDataReady");
		
		// The state check makes the event fire at most once per OnLoggedIn: after it fires, the
		// state is DONE and later calls do nothing.
		if (loadingState == LoadingState.WAITING_FOR_INITIAL_PLAYER_DATA && haveUserPicture && !String.IsNullOrEmpty(myUserName)) 
		{
			Util.Log("user data ready");
			loadingState = LoadingState.DONE;
			if(OnGetUserData != null)
				OnGetUserData();
		} 
	}
	
	public void FriendPictureCallback (Texture texture) 
	{
	}
	
	/// <summary>
	/// A Unity coroutine: it waits for the WWW download to finish, then passes its texture to the
	/// callback.
	/// </summary>
	IEnumerator LoadPictureEnumerator (string url, LoadPictureCallback callback) 
	{
		var www = new WWW (url);  
		
    	yield return www;
	    
		callback(www.texture);
	}
	
	void LoadPictureAPI (string url, LoadPictureCallback callback) 
	{   
		
	    // Two steps: the Graph API reply is parsed into an image URL, then that URL is downloaded.
	    // On an API error the callback is never called.
	    FB.API (url, HttpMethod.GET, delegate(FBResult result) {
	    	if (result.Error != null) {
		      Util.LogError(result.Error);		      
		      return;
		    }
		    
		    var imageUrl = Util.DeserializePictureURLString (result.Text);
            StartCoroutine(LoadPictureEnumerator(imageUrl, callback));
	  	});
	}
	
	void LoadPictureURL (string url, LoadPictureCallback callback) 
	{
        StartCoroutine(LoadPictureEnumerator(url, callback));
	}
	
	#region share _screenshots
	
	public void ShareScreenShot(Texture2D _screenshot, string _facebookTest) {
		WWWForm screenshotForm = new WWWForm ();
  		// The PNG bytes and the message are sent as a multipart form POST to the me/photos
  		// endpoint.
  		byte[] pngScreenShot = _screenshot.EncodeToPNG () ;
		
		screenshotForm.AddBinaryData ("image", pngScreenShot, "InteractiveConsole.png");
		screenshotForm.AddField("message", _facebookTest);	
		
		FB.API ("me/photos", HttpMethod.POST, CallbackScreenshot, screenshotForm);  
	}
	
	public void CallbackScreenshot(FBResult _result) {
		Debug.Log("SCREENSHOT SHARED: "+_result.Text);
		
		EventTracker.FacebookShareScreenshotTrackInfo FacebookShareScreenshotInfo  = new EventTracker.FacebookShareScreenshotTrackInfo("Main Menu");
	}	
	
	#endregion

	#region GETTERS

	public Texture GetMyPicture() {
		return userTexture;
	}
	
	public string GetMyName() {
		return myUserName;
	}
	
	public int GetMyScore() {
		return myScore;
	}

	#endregion
}
