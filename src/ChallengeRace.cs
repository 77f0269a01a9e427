/*
 * Race subtype for challenge races, with no fields of its own.
 */
using UnityEngine;

public class ChallengeRace : Race {

}
