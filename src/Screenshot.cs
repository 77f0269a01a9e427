/*
 * Renders this object's camera once into a temporary texture sized like the main camera, copies it
 * into a new Texture2D and then points the camera back at the resolution changer's render texture.
 * The size is read once in Awake.
 */
using UnityEngine;

public class Screenshot : MonoBehaviour 
{
    int resWidth;
    int resHeight;

    public IxvoZo.ScreenResolutionChanger screenResolution;

    void Awake () 
    {
        resWidth = (int)Camera.main.pixelWidth;
        resHeight = (int)Camera.main.pixelHeight;
    }

    public Texture2D TakeScreenShot()    
    {
        RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
        camera.targetTexture = rt;
        Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
        camera.Render();
        // ReadPixels copies from RenderTexture.active, so rt must be active after Render and
        // before the read.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        screenShot.Apply();
        camera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);
        string filename = "Screenshot" + resWidth + "x" + resHeight;

        Debug.Log(string.Format("Took screenshot to: {0}", filename));

        camera.targetTexture = screenResolution.renderTexture;
        return screenShot;
    }
}
