/*
 * Stores per-copilot data and turns it into gameplay values and spawned objects.
 * ColorCustomization holds a base color plus hue, saturation and value adjustments, both overall
 * and for each of the R, G and B channels. CopilotManager keeps the serialized list of Copilot
 * entries; each Copilot divides its raw stats by the manager's shared static maxima to get
 * fractions. The manager spawns a copilot prefab from Resources by list index, moves it to a
 * layer, and builds default save data with one entry per copilot. A copilot's list position is
 * used as its resource folder number, affinity slot and weapon-level key, so the list order
 * matters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class ColorCustomization
{
    /// <summary>
    /// Saturation and value fields start at 1 and hue shifts at 0 when not otherwise set; the
    /// constructor overwrites every field.
    /// </summary>
    public Color color;
    public float hueSift;
    public float saturation = 1;
    public float value = 1;
    public float hueShiftR;
    public float saturationR = 1;
    public float valueR = 1;
    public float hueShiftG;
    public float saturationG = 1;
    public float valueG = 1;
    public float hueShiftB;
    public float saturationB = 1;
    public float valueB = 1;
    /// <summary>
    /// Each argument is stored in the field at the same position; _hueShift goes into hueSift.
    /// </summary>
    public ColorCustomization(Color _color, float _hueShift, float _saturation, float _value, float _hueShiftR, float _saturationR, float _valueR, float _hueShiftG, float _saturationG, float _valueG, float _hueShiftB, float _saturationB, float _valueB)
    {
        this.color = _color;
        this.hueSift = _hueShift;
        this.saturation = _saturation;
        this.value = _value;
        this.hueShiftR = _hueShiftR;
        this.saturationR = _saturationR;
        this.valueR = _valueR;
        this.hueShiftG = _hueShiftG;
        this.saturationG = _saturationG;
        this.valueG = _valueG;
        this.hueShiftB = _hueShiftB;
        this.saturationB = _saturationB;
        this.valueB = _valueB;
    }
}

public class CopilotManager : MonoBehaviour {
    [System.Serializable]
    public class Copilot : AbstractEntity
    {
        public enum SpecType
        {
            AIMING,
            RELOADING
        }


        public string name = "Copilot";
        public int sortingNum;
        public string nick = "Nickname";
        public int aimingStat;
        public int reloadStat;
        public float affinityModifier;
        public int cashPrice;
        public int goldPrice;
        public CopilotWeaponSpecs weapon1;
        public CopilotWeaponSpecs weapon2;

        /// <summary>
        /// A _weaponNumber of 1 picks weapon1, and any other number picks weapon2. The int spec is
        /// divided by a float maximum, so the result is a fraction and is not clamped: a spec of 45
        /// against the max of 100 gives 0.45.
        /// </summary>
        public float GetWeaponSpecPercent(int _weaponNumber, CopilotWeaponSpecs.SpecType _type, int _lvl)
        {
            CopilotWeaponSpecs weapon = _weaponNumber == 1 ? weapon1 : weapon2;
            int specValue = weapon.GetWeaponSpecValue(_type, _lvl);
            float specMaxValue = GetWeaponSpecMaxValue(_type);
            return specValue / specMaxValue;
        }

        /// <summary>
        /// The raw stat is boosted by affinity and floored before the division. Example: aimingStat
        /// 60, affinityModifier 0.5, affinity 20 gives a multiplier of 1.1; 60 × 1.1 = 66, floored
        /// to 66, and 66 / 100 = 0.66.
        /// </summary>
        public float GetCopilotSpecPercent(SpecType _type, int _affinity)
        {
            int affinity = Mathf.FloorToInt(GetCopilotSpecValue(_type) * GetAffinityMultiplier(_affinity));
            float specMaxValue = GetCopilotSpecMaxValue(_type);
            return affinity / specMaxValue;
        }

        private float GetAffinityMultiplier(int _affinity)
        {
            // Affinity is read as a percentage scaled by affinityModifier, so an affinity of 0
            // gives a multiplier of exactly 1.
            return 1 + (affinityModifier * _affinity * 0.01f);
        }

        private int GetCopilotSpecValue(SpecType _type)
        {
            switch (_type)
            {
                case SpecType.AIMING:
                    return aimingStat;
                case SpecType.RELOADING:
                    return reloadStat;
                // An unknown type logs an error and returns -1 as its value.
                default:
                    Debug.LogError("Copilots doesn't have a Spec " + _type + "!");
                    return -1;
            }
        }

        private int GetCopilotSpecMaxValue(SpecType _type)
        {
            switch (_type)
            {
                case SpecType.AIMING:
                    return maxAiming;
                case SpecType.RELOADING:
                    return maxReloading;
                default:
                    Debug.LogError("Copilots doesn't have a max Spec " + _type + "!");
                    return -1;
            }
        }

        private int GetWeaponSpecMaxValue(CopilotWeaponSpecs.SpecType _type)
        {
            switch (_type)
            {
                case CopilotWeaponSpecs.SpecType.DAMAGE_PER_SECOND:
                    return maxDps;
                case CopilotWeaponSpecs.SpecType.CHARGER:
                    return maxCharger;
                case CopilotWeaponSpecs.SpecType.PRECISION:
                    return maxPrecision;
                default:
                    Debug.LogError("Copilot weapons doesn't have a max Spec " + _type + "!");
                    return -1;
            }
        }

        /// <summary>
        /// Copilots have no active-task limit; int.MaxValue is used as the cap.
        /// </summary>
        public override int GetMaxActivesTasks()
        {
            return int.MaxValue;
        }

        public override string GetId()
        {
            // The name is used as the id, so it is the same string that GetCopilotIndex searches
            // for.
            return name;
        }
    }

    /// <summary>
    /// These maxima are shared by every Copilot and are reached through the nested class's access
    /// to its outer class's private statics.
    /// </summary>
    private static int maxAiming = 100;
    private static int maxReloading = 100;
    private static int maxDps = 100;
    private static int maxCharger = 100;
    private static int maxPrecision = 100;

    public List<Copilot> copilots = new List<Copilot>();    

    public GameObject SpawnCopilot(int _layer, int _copilotIndex = -1)
    {
        // A negative argument falls back to the saved selection. Nothing is spawned only when that
        // saved value is exactly -1.
        if (_copilotIndex < 0)
            _copilotIndex = SaveGame<DRSaveGame>.LoadedSaveGame.copilotIndex;
        if (_copilotIndex != -1)
        {
            // Other indices are clamped into range. With 5 copilots, index 7 becomes 4, and a
            // saved value of -3 becomes 0.
            _copilotIndex = Mathf.Clamp(_copilotIndex, 0, copilots.Count - 1);
            Copilot copilot = copilots[_copilotIndex];
            // The prefab path is "Copilot N/Copilot N", so the resource folders must be numbered
            // in list order.
            Object obj = Resources.Load("Copilot " + _copilotIndex + "/Copilot " + _copilotIndex);
            if (obj == null)
            {
                Debug.LogError("[ERROR] Copilot index: " + _copilotIndex + " Name: " + copilot.name + " not found");
                return null;
            }
            // The copilot is spawned at the world origin with no rotation, then renamed to its
            // copilot name.
            GameObject go = (GameObject)Instantiate(obj, Vector3.zero, Quaternion.identity);
            
            SetLayer(go, _layer);
            go.name = copilot.name;
            return go;
        }
        return null;
    }

    /// <summary>
    /// Only objects still on the Default layer are moved, so children placed on other layers keep
    /// them. The root is briefly activated and the search includes inactive children.
    /// Its own active state is restored afterwards.
    /// </summary>
    private void SetLayer(GameObject _target, int _layer)
    {
        // The root is set directly, so it takes the new layer even if it was not on Default.
        _target.layer = _layer;
        bool wasSelfActive = _target.activeSelf;
        _target.SetActive(true);
        Transform[] allChildren = _target.GetComponentsInChildren<Transform>(true);

        foreach (Transform tr in allChildren)
        {
            if (tr.gameObject.layer == LayerMask.NameToLayer("Default"))
                tr.gameObject.layer = _layer;
        }
        _target.SetActive(wasSelfActive);
    }

    public Copilot GetCopilot(int _copilotIndex)
    {
        // Only -1 maps to null; any other index goes to the list unchecked.
        if (_copilotIndex != -1)
            return copilots[_copilotIndex];
        return null;
    }

    public string[] GetSortedCopilotNicks()
    {
        // Each copilot writes to the slot given by its sortingNum, so sortingNum values must cover
        // 0..Count-1. A repeated value lets the later copilot overwrite the earlier one and leaves
        // another slot null.
        string[] result = new string[copilots.Count];
        foreach(Copilot copilot in copilots)
        {
            result[copilot.sortingNum] = copilot.nick;
        }
        return result;
    }

    public string[] GetSortedCopilotNames()
    {
        // This uses the same sortingNum slotting as the nicknames, so both arrays line up.
        string[] result = new string[copilots.Count];
        foreach (Copilot copilot in copilots)
        {
            result[copilot.sortingNum] = copilot.name;
        }
        return result;
    }

    public void AddCopilot(Copilot _copilot)
    {
        copilots.Add(_copilot);
    }

    public List<int> GetDefaultCopilotsAffinities()
    {
        // There is one starting affinity of 0 per copilot, at the copilot's list index.
        List<int> result = new List<int>();
        for (int i = 0; i < copilots.Count; i++)
        {
            result.Add(0);
        }
        return result;
    }

    public Dictionary<string, List<int>> GetDefaultCopilotsWeaponLevels()
    {
        // Keys are list indices as strings. Each holds two zero levels, one for weapon1 and one
        // for weapon2.
        Dictionary<string, List<int>> result = new Dictionary<string, List<int>>();
        for (int i = 0; i < copilots.Count; i++)
        {
            result.Add(i.ToString(), new List<int>() { 0, 0 });
        }
        return result;
    }

    public int GetCopilotIndex(string _copilotName)
    {
        for (int i = 0; i < copilots.Count; i++)
        {
            // The first copilot with a matching name wins. When none matches, the error is logged
            // and 0 is returned, so callers get the first copilot.
            if (copilots[i].name == _copilotName)
                return i;
        }
        Debug.LogError("There's no copilot named '" + _copilotName + "'!");
        return 0;
    }

    public int GetRandomCopilot()
    {
        // The integer overload excludes the upper bound, giving 0..Count-1; an empty list yields
        // 0.
        return UnityEngine.Random.Range(0, copilots.Count);
    }
}
