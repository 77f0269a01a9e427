/// <summary>
/// Six status values, from PROGRESS (0) to FREEZED (5).
/// </summary>
public enum Status
{
	PROGRESS,
	COMPLETED,
	QUICK_COMPLETED,
	CANCELLED,
	PAUSED,
	FREEZED
}
