// Stand-in for UnityEngine.WWW and WWWForm (the engine is not here, and no network): a file:// address
// is read at once from disk; any other address fails with an error.
using System;
using System.IO;

namespace UnityEngine
{
	public class WWW
	{
		private readonly string url;

		public WWW(string url)
		{
			this.url = url;
			if (url == null || !url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				error = "no network: cannot reach " + url;
				return;
			}
			// Read only so that a file that cannot be read reports an error.
			try
			{
				File.ReadAllBytes(new Uri(url).LocalPath);
			}
			catch (Exception e)
			{
				error = "cannot read " + url + ": " + e.Message;
			}
		}

		// Done as soon as it is made.
		public bool isDone
		{
			get { return true; }
		}

		// Null when the file was read.
		public string error { get; private set; }

		// A blank 2 x 2 texture named after the address.
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.name = url;
				return t;
			}
		}
	}

	// Takes the fields it is given; nothing sends it.
	public class WWWForm
	{
		public void AddField(string fieldName, string value)
		{
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
		}
	}
}
