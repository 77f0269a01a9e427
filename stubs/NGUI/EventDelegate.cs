// Stand-in for NGUI's EventDelegate (the UI library is not here): a callback kept in a list, run on demand.
using System.Collections.Generic;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	private Callback callback;

	public EventDelegate(Callback call)
	{
		callback = call;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate d in list.ToArray())
		{
			if (d != null && d.callback != null)
			{
				d.callback();
			}
		}
	}
}
