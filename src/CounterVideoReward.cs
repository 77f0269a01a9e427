using System;
using UnityEngine;

/// <summary>
/// Offers a rewarded video after a race. Watching it through (FyberManager) or declining closes
/// the popup and tells the caller whether the video was watched; no video to show counts as not
/// watched.
/// </summary>
public class CounterVideoReward : DRWindow
{
	[SerializeField] private GameObject watchBtn = null;
	[SerializeField] private GameObject crossBtn = null;

	private Action<bool> onClose;
	private bool watched;

	public void Open(Action<bool> _onClose)
	{
		onClose = _onClose;
		watched = false;
		Open();
	}

	public override void Open()
	{
		UIEventListener.Get(watchBtn).onClick += OnWatchTouch;
		UIEventListener.Get(crossBtn).onClick += Close;
		base.Open();
	}

	public override void Close(bool _withAnimation)
	{
		UIEventListener.Get(watchBtn).onClick -= OnWatchTouch;
		UIEventListener.Get(crossBtn).onClick -= Close;
		base.Close(_withAnimation);
		// The caller learns once, whichever way the popup closed.
		if (onClose != null)
		{
			Action<bool> callback = onClose;
			onClose = null;
			callback(watched);
		}
	}

	private void OnWatchTouch(GameObject _target)
	{
		FyberManager.Instance.LoadVideoReward(OnVideoFinished, OnVideoFailed);
	}

	private void OnVideoFinished()
	{
		watched = true;
		Close(false);
	}

	private void OnVideoFailed()
	{
		Close(false);
	}
}
