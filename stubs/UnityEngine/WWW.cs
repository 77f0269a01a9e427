// Stand-in for UnityEngine.WWW and WWWForm (the engine is not here, and no network): a file:// address
// is read at once from disk; any other address fails with an error.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class WWW
	{
		private readonly string url;
		private readonly byte[] data = new byte[0];

		public WWW(string url)
		{
			this.url = url;
			if (url == null || !url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				error = "no network: cannot reach " + url;
				return;
			}
			try
			{
				data = File.ReadAllBytes(new Uri(url).LocalPath);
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

		// A blank texture: of the image's size for a PNG, else 2 x 2.
		public Texture2D texture
		{
			get
			{
				bool png = data.Length >= 24 && data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71;
				Texture2D t = png ? new Texture2D(ReadInt(16), ReadInt(20)) : new Texture2D(2, 2);
				t.name = url;
				return t;
			}
		}

		private int ReadInt(int at)
		{
			return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
		}
	}

	// Holds the fields it is given; nothing sends it.
	public class WWWForm
	{
		private readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

		public void AddField(string fieldName, string value)
		{
			fields[fieldName] = value;
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			files[fieldName] = contents;
		}
	}
}
