/*
 * Six quality levels ordered by value, from Disabled (0) up to High (5).
 */
using UnityEngine;

namespace AmplifyOcclusion
{
    public enum QualityLevel
    {
        Disabled = 0,
        Performance = 1,
        Fast = 2,
        Medium = 3,
        Normal = 4,
        High = 5
    }
}
