/// <summary>
/// A race score counter, keyed by ScoreTypes.
/// </summary>
public class DRScore : BravoScore<ScoreTypes>
{
	public DRScore(ScoreTypes _type, MeasureTypeEnum _measureType, float _initialValue, bool _availableToCalculateAll)
		: base(_type, _measureType, _initialValue, _availableToCalculateAll)
	{
	}
}
