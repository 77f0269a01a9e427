// Stand-in for the Facebook SDK's callback object: hands the SDK's answers back on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
	internal class FacebookCallbacks : MonoBehaviour
	{
		private static FacebookCallbacks instance;

		private readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

		internal static void Post(Action answer)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("FacebookCallbacks");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<FacebookCallbacks>();
			}
			instance.pending.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
		}

		private void Update()
		{
			int frame = Time.frameCount;
			List<KeyValuePair<int, Action>> due = pending.FindAll(p => p.Key < frame);
			pending.RemoveAll(p => p.Key < frame);
			foreach (KeyValuePair<int, Action> p in due)
			{
				p.Value();
			}
		}
	}
}
