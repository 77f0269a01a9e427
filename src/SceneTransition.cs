/*
 * Abstract base that subclasses implement to run a screen transition's Enter and Exit steps.
 */
using System;
using UnityEngine;

public abstract class SceneTransition : MonoBehaviour
{
    // ENTER => covering the screen
    public abstract void Enter(Action _callback, string[] _levels);

    public abstract void Exit(Action _callback);
}
