/*
 * Keeps its game object across scene loads; EndGame has an empty body.
 */
using UnityEngine;

public class MyUserFacebook : MonoBehaviour
{
    private static MyUserFacebook instance;

    private int score;

    private int? highScore;

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public static void EndGame()
    {
    }
}
