// Stand-in for the texture-painting package's painter (the package is not here): holds its settings
// and paints nothing.
using UnityEngine;

/// <summary>
/// Stores the values its setters and Initialize are given; Initialize ignores keepTarget and
/// ForceColorUpdate does nothing, so nothing gets painted.
/// </summary>
public class TexturePaintScript : MonoBehaviour
{
	public Vector2 uvCoordsToPaint;
	public string materialTextureSlot;
	public Renderer rendererToUse;
	public bool useColorDissipation;
	public int resolution;
	public bool useStartColorTexture;
	public Texture startingColorTextureSource;
	public Texture targetTexture;
	public bool initialized;
	public bool colorSyncWithUpdate;
	public float colorUpdateFPS;
	public float colorDissipationStrength;
	public Color colorDissipateTo;

	public void Initialize(Texture target, bool keepTarget)
	{
		targetTexture = target;
		initialized = true;
	}

	public void ForceColorUpdate()
	{
	}

	public void ChangeColorDissipationBool(bool value)
	{
		useColorDissipation = value;
	}

	public void SetColorSyncWithUpdate(bool value)
	{
		colorSyncWithUpdate = value;
	}

	public void SetColorUpdateFPS(float value)
	{
		colorUpdateFPS = value;
	}

	public void ChangeColorDissipationStrength(float value)
	{
		colorDissipationStrength = value;
	}

	public void ChangeColorDissipateTo(Color value)
	{
		colorDissipateTo = value;
	}
}
