/*
 * Four effect quality levels, from High (0) down to Fastest (3).
 */
namespace FxProNS {
	public enum EffectsQuality
	{
		High = 0,
		Normal = 1,
		Fast = 2,
		Fastest = 3
	}	
}
