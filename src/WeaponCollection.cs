/*
 * Builds a vehicle's weapons at startup and controls them afterward. Initialize turns each
 * definition into a Weapon component on its anchor, copying the prefab's public fields and some
 * companion components. It then sets the shared target caster and layer names, and attaches dummy
 * weapons that reference the first main weapon. The resulting arrays back the trigger, damage,
 * reload and readiness methods, so Initialize must run before those methods are used. The turret
 * list receives aiming points.
 */
using System;
using System.Reflection;
using UnityEngine;

public class WeaponCollection : MonoBehaviour {
    public WeaponsDefinition[] mainWeaponsDefinition;
    public DummyWeaponsDefinition[] dummyWeaponsDefinition;
    public WeaponsDefinition[] secondaryWeaponsDefinition;

    private Weapon[] mainWeapons;
    private Weapon[] secondaryWeapons;

    public SimpleTurret[] mainWeaponsTurrets;

    [Serializable]
    public class WeaponsDefinition {
        public Weapon weaponPrefab;
        public Transform anchor;
        public Transform shootPoint;
    }
    [Serializable]
    public class DummyWeaponsDefinition {
        public DummyWeapon weaponPrefab;
        public Transform anchor;
        public Transform shootPoint;
    }

    public Weapon[] MainWeapons {
        get {
            return mainWeapons;
        }
        private set {
            mainWeapons = value;        
        }    
    }

    public Weapon[] SecondaryWeapons {
        get {
            return secondaryWeapons;
        }
        private set {
            secondaryWeapons = value;
        }
    }

    /// <summary>
    /// Main weapons are built first because each dummy weapon points at MainWeapons[0], which needs
    /// at least one main weapon whenever a dummy is defined.
    /// </summary>
    public void Initialize(WeaponTargetCaster _primaryWeaponsCaster, WeaponTargetCaster _secondaryWeaponCaster, string _shooterLayer, string _bulletsLayer) {
        InitializeWeapons(mainWeaponsDefinition, ref mainWeapons, _primaryWeaponsCaster, _shooterLayer, _bulletsLayer);        
        InitializeWeapons(secondaryWeaponsDefinition, ref secondaryWeapons, _secondaryWeaponCaster, _shooterLayer, _bulletsLayer);

        foreach (DummyWeaponsDefinition _dummyWeapon in dummyWeaponsDefinition) {
            DummyWeapon _weapon = _dummyWeapon.anchor.gameObject.AddComponent<DummyWeapon>();
            _weapon.realWeapon = MainWeapons[0];
            _weapon.shootPoint = _dummyWeapon.shootPoint;
            _weapon.Initialize();
        }
    }
    /// <summary>
    /// The ref parameter lets one routine fill either the main or the secondary array. Each entry
    /// is a Weapon component added to its definition's anchor, set from the prefab and then
    /// initialized.
    /// </summary>
    void InitializeWeapons(WeaponsDefinition[] _origin, ref Weapon[] _weapons, WeaponTargetCaster _primaryWeaponsCaster, string _shooterLayer, string _bulletsLayer) {
        _weapons = new Weapon[_origin.Length];
        int _index = 0;
        foreach (WeaponsDefinition _def in _origin) {
            Weapon _new = _def.anchor.gameObject.AddComponent<Weapon>();
            // The copy comes before the per-instance assignments, so the shoot point, caster and
            // layers override whatever the prefab held.
            CopyWeapon(_def.weaponPrefab, _new);
            _new.shootPoint = _def.shootPoint;
            _new.targetCaster = _primaryWeaponsCaster;
            _new.layerToIgnore = _shooterLayer;
            _new.bulletsLayer = _bulletsLayer;
            _new.Initialize();

            _weapons[_index] = _new;
            _index++;
        } 
    }


    public void ToggleMainWeapons(bool _toggle) {
        if (_toggle) {
            foreach (Weapon _weapon in MainWeapons) {
                _weapon.PressTrigger();
            }
        } else {
            foreach (Weapon _weapon in MainWeapons) {
                _weapon.ReleaseTrigger();
            }
        }        
    }

    public void ToggleSecondaryWeapon(bool _toggle) {
        if (_toggle) {
            foreach (Weapon _weapon in SecondaryWeapons) {
                _weapon.PressTrigger();
            }
        } else {
            foreach (Weapon _weapon in SecondaryWeapons) {
                _weapon.ReleaseTrigger();
            }
        }
    }

    public void SetAimingPoint(Vector3 _target) {
        // Aiming goes only through the turrets in mainWeaponsTurrets; the Weapon objects
        // themselves are not touched.
        foreach(SimpleTurret _turret in mainWeaponsTurrets) {
            _turret.TargetPosition = _target;            
        }
    }

    public void ToggleTurrets(bool _enabled) {
        foreach (SimpleTurret _turret in mainWeaponsTurrets) {
            _turret.enabled = _enabled;
        }
    }

    public void SetSecondaryAimingPoint(Vector3 _target) {
    }


    void CopyWeapon(Weapon _original, Weapon _new) {
        // GetFields with no flags returns public fields only, so private state and properties are
        // not copied. Each value is assigned as-is, so reference fields end up pointing at the
        // prefab's objects.
        foreach (FieldInfo _fieldInfo in _original.GetType().GetFields()) {
            _fieldInfo.SetValue(_new, _fieldInfo.GetValue(_original));
        }

        // Each companion component found on the prefab is recreated on the new weapon's object and
        // its public fields are copied the same way; absent ones are skipped.
        WeaponTraces _originalTraces = _original.GetComponent<WeaponTraces>();
        if (_originalTraces != null) {
            WeaponTraces _newTraces = _new.gameObject.AddComponent<WeaponTraces>();

            foreach (FieldInfo _fieldInfo in _originalTraces.GetType().GetFields()) {
                _fieldInfo.SetValue(_newTraces, _fieldInfo.GetValue(_originalTraces));
            }
        }

        ShootLights _originalLights = _original.GetComponent<ShootLights>();
        if (_originalLights != null) {
            ShootLights _newLights = _new.gameObject.AddComponent<ShootLights>();

            foreach (FieldInfo _fieldInfo in _originalLights.GetType().GetFields()) {
                _fieldInfo.SetValue(_newLights, _fieldInfo.GetValue(_originalLights));
            }
        }

        DRCustomWeaponParameters _originalCustomParams = _original.GetComponent<DRCustomWeaponParameters>();
        if (_originalCustomParams != null) {
            DRCustomWeaponParameters _newCustomParams = _new.gameObject.AddComponent<DRCustomWeaponParameters>();

            foreach (FieldInfo _fieldInfo in _originalCustomParams.GetType().GetFields()) {
                _fieldInfo.SetValue(_newCustomParams, _fieldInfo.GetValue(_originalCustomParams));
            }
        }

        SpecialBullet _originalSpecialBullet = _original.GetComponent<SpecialBullet>();
        if (_originalSpecialBullet != null) {
            SpecialBullet _newSpecialBullet = _new.gameObject.AddComponent<SpecialBullet>();

            foreach (FieldInfo _fieldInfo in _originalSpecialBullet.GetType().GetFields()) {
                _fieldInfo.SetValue(_newSpecialBullet, _fieldInfo.GetValue(_originalSpecialBullet));
            }
        }
    }

    public void MultMainDamage(float _mult) {
        foreach (Weapon _weapon in MainWeapons) {
            // Damage is multiplied in place, so repeated calls compound: two calls with 1.5 give
            // 2.25 times the base damage.
            _weapon.weaponDamage *= _mult;
        }
    }

    public void MultSecondaryDamage(float _mult) {
        foreach (Weapon _weapon in SecondaryWeapons) {
            _weapon.weaponDamage *= _mult;
        }
    }

    public void ForceReloadSecondary() {
        foreach (Weapon _weapon in SecondaryWeapons) {
            _weapon.ForceReloading();
        }
    }

    public bool AreSecondaryWeaponsReady() {
        // Starts true and ANDs in each weapon's not-empty state, so it returns true for an empty
        // array and false if any magazine is empty.
        bool _ready = true;

        foreach (Weapon _weapon in secondaryWeapons) {
            _ready &= !_weapon.IsMagazineEmpty();
        }

        return _ready;
    }
}
