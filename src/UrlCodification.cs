/// <summary>
/// Url codification.
/// </summary>
public enum UrlCodification 
{
	/// <summary>
	/// A default-initialised field holds NONE, the zero value.
	/// </summary>
	NONE,
	S3Unencrypted,
	S3
}
