/*
 * Draws every transform below this object as debug lines each frame, in the editor too. It
 * recurses from the root and draws a segment for each parent-child link and a small axis cross at
 * each child.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BoneDebug : MonoBehaviour 
{
    private void drawbone(Transform t) 
	{
        foreach (Transform child in t)
        {
            float debugBonduaryScale = 0.05f;

            Vector3 xaxis = new Vector3(debugBonduaryScale, 0, 0);
            Vector3 yaxis = new Vector3(0, debugBonduaryScale, 0);
            Vector3 zaxis = new Vector3(0, 0, debugBonduaryScale);

            xaxis = child.rotation * xaxis;
            yaxis = child.rotation * yaxis;
            zaxis = child.rotation * zaxis;
            
            // The segment stops 10% short of each end, so links that meet at one joint stay apart.
            Debug.DrawLine(t.position * 0.1f + child.position * 0.9f , t.position * 0.9f + child.position * 0.1f, Color.white);

            // The axes follow the child's world rotation: red for x, green for y, blue for z, each
            // 0.05 units long.
            Debug.DrawLine(child.position, child.position + xaxis, Color.red);
            Debug.DrawLine(child.position, child.position + yaxis, Color.green);
            Debug.DrawLine(child.position, child.position + zaxis, Color.blue);

            drawbone(child);
        }

    }

    void Update()
    {
        drawbone(transform);
    }
}
