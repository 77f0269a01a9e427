/*
 * Opens the rewarded video offer with a callback and checks that it answers false exactly once. It
 * does so both when Watch is clicked and no video comes, and when Cross is clicked, and the first
 * answer also closes the offer.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The core's classes that build before the rest of the core: the rewarded video offer.
public class CoreTests : EngineTest
{
	[Fact]
	public void TheVideoOfferAnswersNotWatchedOnceWhenNoVideoComesOrItIsDeclined()
	{
		Boot();
		GameObject go = Make("Video Offer", typeof(CounterVideoReward));
		CounterVideoReward offer = go.GetComponent<CounterVideoReward>();
		GameObject watch = new GameObject("Watch");
		GameObject cross = new GameObject("Cross");
		Set(offer, "watchBtn", watch);
		Set(offer, "crossBtn", cross);
		go.SetActive(true);
		Step(0.05f);
		List<bool> answers = new List<bool>();

		offer.Open(answers.Add);
		watch.SendMessage("OnClick");
		Step(0.1f);
		Assert.Equal(new[] { false }, answers);
		Assert.False(go.activeSelf);

		// Reopening the same offer must add exactly one more false to the list.
		offer.Open(answers.Add);
		cross.SendMessage("OnClick");
		Step(0.1f);
		Assert.Equal(new[] { false, false }, answers);
	}
}
