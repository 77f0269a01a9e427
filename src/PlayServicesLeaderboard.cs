/*
 * An Android-only button that opens the Google Play Games achievements or leaderboard UI. A click
 * when not signed in authenticates first, and a spinning loading sprite replaces the ranking
 * sprite until the callback arrives. The authentication result is stored in the save game. Update
 * also clears the stored flag if a sign-in seen earlier is lost.
 */
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[RequireComponent(typeof(UIButton))]
[RequireComponent(typeof(UIEventListener))]
public class PlayServicesLeaderboard : MonoBehaviour
{
    public string leaderboardId;
    public Transform loadingSprite;
    public Transform rankingSprite;
    public bool showAchievementsInsteadOfLeaderboard;
    UIEventListener listener;
    bool logging;
    bool wasAuthenticated;

    void Start()
    {
        ToggleLoading(false);
        wasAuthenticated = Social.localUser.authenticated;
        GetComponent<UIEventListener>().onClick += ClickToShowLeaderboard;
    }

    void OnEnable()
    {
        // This check runs on every enable, so the button is hidden on every other platform.
        if (Application.platform != RuntimePlatform.Android)
            gameObject.SetActive(false);
    }

    void Update()
    {
        if (logging)
            loadingSprite.Rotate(Vector3.forward * 10f * Time.deltaTime);

        // wasAuthenticated is never set back to false, so after a sign-out this write repeats
        // every frame.
        if (wasAuthenticated && !Social.localUser.authenticated)
            Blackboard.saveGame.googlePlayAuthenticated = false;
    }

    void ToggleLoading(bool _loading)
    {
        loadingSprite.gameObject.SetActive(_loading);
        rankingSprite.gameObject.SetActive(!_loading);
    }

    void ClickToLogIn(GameObject _target)
    {
        logging = true;
        ToggleLoading(true);
        Social.localUser.Authenticate((success) =>
        {
            if (success)
            {
                LogginSucceded();
                // This retries the original click. Authentication now succeeded, so it goes
                // straight to the requested UI.
                ClickToShowLeaderboard(_target);
                Blackboard.saveGame.googlePlayAuthenticated = true;
                wasAuthenticated = true;
            }
            else
            {
                LogginError();
                Blackboard.saveGame.googlePlayAuthenticated = false;
            }
        });
    }

    void LogginSucceded()
    {
        Debug.Log("LOGGED IN PLAY SERVICES");
        logging = false;
        ToggleLoading(false);
    }

    void LogginError()
    {
        Debug.Log("ERROR LOGGING IN PLAY SERVICES");
        logging = false;
        ToggleLoading(false);
    }

    void ClickToShowLeaderboard(GameObject _target)
    {
        if (!Social.localUser.authenticated)
        {
            ClickToLogIn(_target);
            return;
        }

        if (showAchievementsInsteadOfLeaderboard)
            Social.ShowAchievementsUI();
        else if (string.IsNullOrEmpty(leaderboardId))
            Social.ShowLeaderboardUI();
        else
            PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId);
    }
}
