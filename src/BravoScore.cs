/// <summary>
/// One score counter, keyed by a value of T. availableToCalculateAll says whether it counts in
/// the total of all scores.
/// </summary>
public class BravoScore<T>
{
	public enum MeasureTypeEnum
	{
		UNIT
	}

	public T type { get; private set; }
	public MeasureTypeEnum measureType { get; private set; }
	public float Value { get; private set; }
	public bool availableToCalculateAll;

	public BravoScore(T _type, MeasureTypeEnum _measureType, float _initialValue, bool _availableToCalculateAll)
	{
		type = _type;
		measureType = _measureType;
		Value = _initialValue;
		availableToCalculateAll = _availableToCalculateAll;
	}

	public void Increase(float _amount)
	{
		Value += _amount;
	}
}
