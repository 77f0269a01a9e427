namespace AnimationOrTween
{
	/// <summary>
	/// DoNothing is zero, so an unset field leaves disabled objects untouched.
	/// </summary>
	public enum EnableCondition
	{
		/// <summary>
		/// Do absolutely nothing if the object is disabled.
		/// </summary>

		DoNothing = 0,

		/// <summary>
		/// If the game object is disabled, the script will enable it and start the animation.
		/// </summary>

		EnableThenPlay = 1,

		/// <summary>
		/// Animation will proceed even though the script is disabled.
		/// </summary>

		IgnoreDisabledState = 2,
	}
}
