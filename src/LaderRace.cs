/*
 * Race subtype for ladder races, with no fields of its own.
 */
using UnityEngine;

public class LaderRace : Race {
}
