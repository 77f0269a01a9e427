/*
 * Inspector data that places the camera and the info panel for three car details (the car and two
 * weapons). Each detail has separate offset sets for normal and special cars, and GetOffsets
 * chooses between them.
 */
using UnityEngine;

public class MenuCarConfiguration : MonoBehaviour
{
    [System.Serializable]
    public class Detail
    {
        [System.Serializable]
        public class Offsets
        {
            public Vector3 camPositionOffset    = Vector3.zero;
            public Vector3 camRotationOffset    = Vector3.zero;
            public float camDistance            = 0;
            public Vector3 infoPositionOffset   = Vector3.zero;
            public Vector3 infoRotationOffset   = Vector3.zero;
            public Vector3 infoScale            = Vector3.one;
        }

        public Transform transform                  = null;
        public Vector3 buttonPositionOffset         = Vector3.zero;
        public Offsets normalCar;
        public Offsets specialCar;

        /// <summary>
        /// The flag picks one of the two inspector-filled sets as a whole; the sets are never
        /// merged.
        /// </summary>
        public Offsets GetOffsets(bool _isSpecialCar)
        {
            return _isSpecialCar ? specialCar : normalCar;
        }
    }

    public Detail carInfo;
    public Detail weapon1Info;
    public Detail weapon2Info;
}
