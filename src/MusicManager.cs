/*
 * Singleton music player with timed volume fades; SetVolume starts a fade and Update moves volume
 * toward the target each frame.
 */
using System;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    private AudioSource audioSource;

    [Range(0f, 1f)]
    public float volume = 1f;

    [Range(0f, 1f)]
    public float defaultVolume = 1f;

    private float targetVolume;

    private float timeCounter;

    private float maxTime;

    private float originalVolume;

    public static MusicManager Instance { get; private set; }

    private void Awake()
    {
        MusicManager.Instance = this;
        this.audioSource = base.audio;
    }

    private void OnDestroy()
    {
        MusicManager.Instance = null;
    }

    private void Update()
    {
        if (this.timeCounter < this.maxTime)
        {
            // Dividing by timeScale turns scaled deltaTime back into real time, so fades take the
            // same time during slow motion.
            this.timeCounter = Mathf.Min(this.timeCounter + Time.deltaTime / Time.timeScale, this.maxTime);
            // Linear fade: going from 1 to 0 over 2 seconds gives volume 0.5 after 1 second.
            this.volume = Mathf.Lerp(this.originalVolume, this.targetVolume, this.timeCounter / this.maxTime);
        }
        this.audioSource.volume = this.volume;
    }

    public void Play()
    {
        this.audioSource.Play();
    }

    public void Play(AudioClip _clip)
    {
        this.audioSource.clip = _clip;
        this.audioSource.Play();
    }

    public void Stop()
    {
        this.audioSource.Stop();
    }

    public void SetVolume(float _newVolume, float _time)
    {
        // A zero time sets the volume at once; maxTime 0 also stops any running fade, since
        // timeCounter is never below 0.
        if (_time == 0f)
        {
            this.volume = _newVolume;
            this.maxTime = 0f;
            this.targetVolume = _newVolume;
            this.audioSource.volume = this.volume;
        }
        else
        {
            this.timeCounter = 0f;
            this.maxTime = _time;
            this.targetVolume = _newVolume;
            this.originalVolume = this.volume;
        }
    }
}
