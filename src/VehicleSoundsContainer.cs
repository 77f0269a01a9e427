/*
 * Holds a vehicle's audio clips; GetSoundClip returns a single clip unchanged, or a random element
 * whose index from the integer Random.Range lies in 0 to Length-1, so the array must not be empty.
 */
using UnityEngine;

public class VehicleSoundsContainer : MonoBehaviour
{
    // VARIABLES PUBLICAS
    public AudioClip engineIdle;
    public AudioClip engineMove;
    public AudioClip engineStartLine;

    public AudioClip gearChange;

    public AudioClip driftGravel;
    public AudioClip driftTarmac;

    public AudioClip[] hitCollisions;

    public AudioClip damageChangeState;
    public AudioClip[] vehicleDestroyed;
    public AudioClip vehicleFire;

    public AudioClip GetSoundClip(AudioClip _clipToReturn)
    {
        return _clipToReturn;
    }

    public AudioClip GetSoundClip(AudioClip[] _clipToReturn)
    {
        return _clipToReturn[Random.Range(0, _clipToReturn.Length)];
    }
}
