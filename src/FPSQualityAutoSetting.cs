/*
 * On first launch, lowers the graphics quality until the game keeps a target frame rate, then
 * loads the main menu. Awake spawns enough copies of a reference mesh to reach the vertex budget
 * in vertexCount, and a short coroutine starts the first measuring window. Update counts frames in
 * windows of timeToGatherPerformanceInfo seconds. A window with too few frames lowers the quality
 * level by one step and starts a new window; a window with enough frames ends the test.
 */
using UnityEngine;

public class FPSQualityAutoSetting : MonoBehaviour
{
	public Material testMaterial;
	public UILabel percentaje;
	public int vertexCount;
	public Mesh referenceMesh;
	public float minAcceptableFramerate = 30f;
	public float timeToGatherPerformanceInfo = 4f;
	private float currentFramerate;
	private float frameCount;
	private float timeToStartGathering;
	private bool enableQualityCheck;

	private void Awake()
	{
		// On later launches this disables the component, so Update never runs, but the rest of
		// Awake still executes.
		if (PlayerPrefs.GetInt("isQualitySaved") != 0)
		{
			enabled = false;
		}
		QualitySettingsConfigurator.Initialize();
		PlayerPrefs.SetInt("isQualitySaved", 1);
		StartCoroutine(WaitForEverythingIsLoaded());
		if (referenceMesh != null)
		{
			// Example: a 10000-vertex budget with a 3000-vertex mesh gives ceil(3.33) = 4 copies.
			int num = Mathf.CeilToInt((float)vertexCount / (float)referenceMesh.vertexCount);
			for (int i = 0; i < num; i++)
			{
				GameObject gameObject = new GameObject("Test" + i);
				MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
				meshFilter.sharedMesh = referenceMesh;
				gameObject.AddComponent<MeshRenderer>();
				gameObject.GetComponent<MeshRenderer>().sharedMaterial = testMaterial;
				gameObject.transform.SetPositionZ(i);
				gameObject.isStatic = true;
			}
		}
	}

	private void Update()
	{
		if (!enableQualityCheck)
			return;
		frameCount++;
		// The progress bar fills over six windows, counted from level load. With 4-second windows,
		// it shows 50.0% at 12 seconds.
		float num = Mathf.Clamp01(Time.timeSinceLevelLoad / (timeToGatherPerformanceInfo * 6f));
		percentaje.text = string.Format("{0}%", (num * 100f).ToString("0.0"));
		if (Time.timeSinceLevelLoad > timeToStartGathering + timeToGatherPerformanceInfo)
		{
			// Example: 30 fps over 4 seconds needs at least 120 frames.
			float num2 = minAcceptableFramerate * timeToGatherPerformanceInfo;
			if (frameCount < num2)
			{
				ChangeQuality();
			}
			else
			{
				FinishPerformanceTest();
			}
		}
	}

	private void ChangeQuality()
	{
		// When this call returns true, the test ends. In either case the frame counter and the
		// window restart.
		bool flag = QualitySettingsConfigurator.Instance.ModifyCurrentQualityLevel(-1);
		if (flag)
		{
			FinishPerformanceTest();
		}
		frameCount = 0f;
		timeToStartGathering = Time.timeSinceLevelLoad;
	}

	private void FinishPerformanceTest()
	{
		Debug.Log("Finished performance check");
		SceneLoader.LoadScene("MainMenu", false, null);
		percentaje.text = "100.0%";
		enabled = false;
	}

	private System.Collections.IEnumerator WaitForEverythingIsLoaded()
	{
		yield return new WaitForSeconds(0.3f);
		timeToStartGathering = Time.timeSinceLevelLoad;
		enableQualityCheck = true;
	}
}
