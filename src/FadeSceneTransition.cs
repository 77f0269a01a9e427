/*
 * Runs a loading overlay for scene changes: it fades in over the old scene, animates a dial
 * needle, and fades out once the new scene is ready. Awake gives the first load a fixed splash
 * with no tips and later loads a random background and tip. Enter fades in and starts a needle
 * sweep that then jitters through RecalculateNeedle until killed; DownloadEnter drives the needle
 * from download progress instead. Exit keeps its callback and, when a SceneInitializer exists,
 * delays the fade-out until its OnInitialize fires.
 */
using System;
using UnityEngine;
using Holoville.HOTween;

public class FadeSceneTransition : SceneTransition
{

    /// <summary>
    /// Static, so only the first Awake in the process sees true and takes the splash branch.
    /// </summary>
    private static bool firstTime = true;

    #region PUBLIC MEMBERS
    public Transform needle;
    public UITexture backGround;
    public UILocalize tipLabel;
    public int numberOfSplashesAvailable;
    public int numberOfTipsAvailable;
    public string firstTimeSplash;
    public GameObject bottom;
    public UIWidget[] loadingWidgets;
    public float maintTainLoadScreenSeconds;
    #endregion

    #region PRIVATE MEMBERS
    private bool waitForInitialization = false;
    private Action cachedCalback;
    private static Action anr;
    #endregion

    #region UNITY METHODS
    private void Awake()
    {
        if (!firstTime)
        {
            if (numberOfSplashesAvailable > 0)
            {
                // Range with int bounds excludes the maximum, so 3 splashes gives
                // loadingBackground_0 to _2.
                backGround.mainTexture = Resources.Load(string.Format("loadingBackground_{0}", UnityEngine.Random.Range(0, numberOfSplashesAvailable).ToString()), typeof(Texture)) as Texture;
            }
            if (numberOfTipsAvailable > 0)
            {
                int tipIndex = UnityEngine.Random.Range(0, numberOfTipsAvailable);
                // In premium mode tip index 4 is replaced by 5.
                if (Blackboard.Instance.premiumMode == true && tipIndex == 4)
                {
                    tipIndex++;
                }
                tipLabel.key = string.Format("_tip{0}", tipIndex.ToString());
            }
        }
        else
        {
            //Splash screen was already used
            firstTime = false;
            backGround.mainTexture = Resources.Load(firstTimeSplash, typeof(Texture)) as Texture;

            //Hide things
            bottom.SetActive(false);
            tipLabel.gameObject.SetActive(false);

            //Squish 50% Y
            foreach (var item in loadingWidgets)
            {
                // Halves the anchor offsets; the int cast truncates toward zero, so 20 becomes 10
                // and -15 becomes -7.
                item.bottomAnchor.absolute = (int)(item.bottomAnchor.absolute * 0.5f);
                item.topAnchor.absolute = (int)(item.topAnchor.absolute * 0.5f);
            }
        }
    }

    private void OnDestroy()
    {
        // Stops needle tweens, including the self-restarting RecalculateNeedle loop, so none keep
        // running on a destroyed transform.
        HOTween.Kill(needle);
    }

    public void DownloadEnter()
    {
        Enter(() =>
        {
            //Do nothing
        });

        // Kills the sweep Enter just started so the needle follows only download progress.
        HOTween.Kill(needle);

        //Listen events
        GameInitializer.Instance.OnDownloadProgress += PercentHandler;
    }
    #endregion

    #region EVENT HANDLERS
    private void PercentHandler(float _downloadProgress)
    {
        // Maps 0–100 percent onto a 270-degree arc: 0 gives -135, 50 gives 0, 100 gives 135; the
        // sign is flipped in the rotation below.
        float angle = (270f * (_downloadProgress / 100f)) - 135f;
        HOTween.To(needle, 0.5f, new TweenParms()
            .Delay(0.5f)
            .Prop("localEulerAngles", new Vector3(0f, 0f, -angle))
            .Ease(EaseType.Linear)
            .UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }
    #endregion

    #region PUBLIC METHODS
    public override void Enter(Action _callback, string[] _levels = null)
    {
        UIRect me = GetComponent<UIRect>();
        // An already opaque screen skips the fade and the needle sweep and calls back at once.
        if (me.alpha != 1f)
        {
            me.alpha = 0f;
            HOTween.To(me, 1f, new TweenParms()
                .Prop("alpha", 1f)
                .OnComplete(() => { _callback(); })
                .UpdateType(UpdateType.TimeScaleIndependentUpdate));

            // Starts at z=135 and sweeps to the negated angle, -135, then hands off to the jitter
            // loop.
            needle.localEulerAngles = new Vector3(0f, 0f, 135f);
            HOTween.To(needle, 0.5f, new TweenParms()
                .Delay(0.5f)
                .Prop("localEulerAngles", -needle.localEulerAngles)
                .Ease(EaseType.Linear)
                .OnComplete(RecalculateNeedle)
                .UpdateType(UpdateType.TimeScaleIndependentUpdate));
        }
        else
        {
            _callback();
        }
    }

    public override void Exit(Action _callback)
    {
        UIRect me = GetComponent<UIRect>();
        me.alpha = 1f;

        //If it is the game, wait for the scene initializer to be initilized
        SceneInitializer scneInit = FindObjectOfType<SceneInitializer>() as SceneInitializer;
        cachedCalback = _callback;
        if (scneInit != null)
        {
            // The fade-out waits for the initializer's ready event; the callback is kept in
            // cachedCalback for that handler.
            scneInit.OnInitialize += HandleOnInitialize;
        }
        else
        {
            // With no initializer, the screen holds for maintTainLoadScreenSeconds, then fades
            // over 0.5 s before calling back.
            HOTween.To(me, 0.5f, new TweenParms()
                .Prop("alpha", 0f)
                .Delay(maintTainLoadScreenSeconds)
                .OnComplete(() =>
                {
                    if (!waitForInitialization)
                        _callback();
                })
                .UpdateType(UpdateType.TimeScaleIndependentUpdate));
        }
    }
    #endregion

    #region PRIVATE METHODS
    private void HandleOnInitialize()
    {
        SceneInitializer scneInit = FindObjectOfType<SceneInitializer>() as SceneInitializer;
        // Unsubscribes so the handler runs once per Exit.
        scneInit.OnInitialize -= HandleOnInitialize;
        UIRect me = GetComponent<UIRect>();
        HOTween.To(me, 0.5f, new TweenParms()
            .Prop("alpha", 0f)
            .Delay(maintTainLoadScreenSeconds)
            .OnComplete(() =>
            {
                if (!waitForInitialization)
                    cachedCalback();
            })
            .UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }

    private void RecalculateNeedle()
    {
        HOTween.Kill(needle);
        // Picks a random angle between 100 and 135 degrees; each 0.1 s tween chains into another,
        // giving a continuous jitter.
        Vector3 neeEuler = new Vector3(0f, 0f, UnityEngine.Random.Range(100f, 135f));
        HOTween.To(needle, 0.1f, new TweenParms()
            .Prop("localRotation", Quaternion.Euler(-neeEuler))
            .Ease(EaseType.Linear)
            .OnComplete(RecalculateNeedle)
            .UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }
    #endregion

}
