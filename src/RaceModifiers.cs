/// <summary>
/// A modifier set on a season mission for the player or the enemy: a named multiplier on what
/// modifier names.
/// </summary>
[System.Serializable]
public class RaceModifiers
{
	public string name;
	public string modifier;
	public float multiplier = 1f;
}
