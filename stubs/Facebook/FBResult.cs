// Stand-in for the Facebook SDK's FBResult: the text of an answer and its error, if any.
public class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	internal FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}
}
