/// <summary>
/// A simple enum used by many of the tweens. Describes what to do with the collider when the animation ends.
/// </summary>

namespace AnimationOrTween
{
	/// <summary>
	/// Values mirror Direction's signs: minus one for reverse, one for forward, zero for neither.
	/// </summary>
	public enum DisableCondition
	{
		/// <summary>
		/// Collider should be disabled when final animation step gets hit.
		/// </summary>

		DisableAfterReverse = -1,

		/// <summary>
		/// Collider is untouched when the animation ends.
		/// </summary>

		DoNotDisable = 0,

		/// <summary>
		/// Collider will get disabled when you are playing the animation in the forward direction.
		/// </summary>

		DisableAfterForward = 1,
	}
}
