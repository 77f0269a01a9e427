/*
 * Shows vehicle damage on its skinned mesh: each life change sets a shader damage value and every
 * blend-shape weight from the remaining health, and a hit may paint a bullet-hole decal into the
 * car's texture. InitializeTextures sets up one painter on the main texture and, when
 * incandescence is enabled in quality settings, a second one on the self-illumination texture
 * whose paint fades over time. ShowDecal finds the hit's UV with a raycast against a mesh collider
 * enabled only for that cast, then moves one shared paint actor there and forces each painter to
 * apply it. The painters and actor are created lazily by InitializeGoreSystem.
 */
using UnityEngine;

public class VehicleGoreSystem : MonoBehaviour
{
    /*
     * CLASE CON EL SISTEMA DE CAMBIOS DE TEXTURA
     * */
    public Texture2D myTexture;
    public SkinnedMeshRenderer skinnedMesh;
    /// <summary>
    /// Holds the MeshCollider used for UV raycasts and receives the painter components.
    /// </summary>
    public GameObject meshObjectForTexturePaint;
    [SerializeField]
    private TexturePaintInfluenceActor bulletHoleObject;
    [SerializeField]
    private Texture2D bulletHoleTextureHOT;
    [SerializeField]
    private MinMax bulletHolesSizeVariation;


    private LifeModule lifeModule;
    /// <summary>
    /// Made a trigger and kept disabled so it is only active during the raycast in ShowDecal.
    /// </summary>
    private MeshCollider colliderForTexturePaint;
    private TexturePaintInfluenceActor instantiatedBulletHoleObject;
    private Transform transformBulletHoleObject;
    private TexturePaintScript texturePaintScript;
    private TexturePaintScript secondaryTexturePaint;
    /// <summary>
    /// Cached prefab size, so each randomized size is computed from it rather than from the
    /// previous hit's size.
    /// </summary>
    private float originalBulletHoleSize;
    private Texture2D originalTexteBulletHole;

    private void Awake()
    {
        lifeModule = GetComponent<LifeModule>();
        skinnedMesh.material.SetFloat("_DamageState", 0f);
        colliderForTexturePaint = meshObjectForTexturePaint.GetComponent<MeshCollider>();
        colliderForTexturePaint.isTrigger = true;
        colliderForTexturePaint.enabled = false;
    }

    private void OnEnable()
    {
        lifeModule.OnLifeChange += HandleOnLifeChange;
    }

    private void OnDisable()
    {
        lifeModule.OnLifeChange -= HandleOnLifeChange;
    }


    /// <summary>
    /// With a health percentage of 0.75 the shader damage becomes 0.25 and every blend shape gets
    /// weight 25.
    /// </summary>
    private void HandleOnLifeChange(GameObject _killer,
                                    Transform _hitPart,
                                    Vector3 _hitPoint,
                                    Vector3 _hitNormal,
                                    float _oldLife,
                                    float _newLife,
                                    LifeModule.DamageTypes _damageType)
    {
        float _healthPercentage = lifeModule.GetPercentage();
        skinnedMesh.material.SetFloat("_DamageState", 1f - _healthPercentage);
        float _weight = 100f - (_healthPercentage * 100f);
        SetAllBlendShapeWeight(_weight);

        if (QualitySettingsConfigurator.Instance.UseBulletHoleDecals)
        {
            // Paints when the killer is not tagged Enemy, or when life is below maximum and the
            // killer is not tagged Player; _killer must be non-null for CompareTag.
            if ((_newLife < lifeModule.maxLife && !_killer.CompareTag("Player")) || !_killer.CompareTag("Enemy"))
            {
                // No decal is painted while the player's vehicle is in CHARGE mode.
                if(GameMode.Instance.GetCurrentGameMode(GameMode.Instance.PlayerVehicle.CarTransform)!=GameModeTypes.CHARGE)
                    ShowDecal(_hitPoint, _hitNormal);
            }
        }
    }

    private void SetAllBlendShapeWeight(float _weight)
    {
        for (int i = 0; i < skinnedMesh.sharedMesh.blendShapeCount; i++)
        {
            skinnedMesh.SetBlendShapeWeight(i, _weight);
        }
    }

    private void ShowDecal(Vector3 _position, Vector3 _normal)
    {
        colliderForTexturePaint.enabled = true;
        // The ray starts one unit out along the hit normal and points back, so a 10-unit cast
        // against this collider alone finds the surface near the hit.
        Ray _ray = new Ray(_position + _normal, -_normal);
        RaycastHit _hit = new RaycastHit();

        if (colliderForTexturePaint.Raycast(_ray, out _hit, 10f))
        {
            if (instantiatedBulletHoleObject == null)
                InitializeGoreSystem();

            transformBulletHoleObject.position = _hit.point;
            // The actor's up axis is turned onto the surface normal.
            transformBulletHoleObject.rotation = Quaternion.FromToRotation(Vector3.up, _hit.normal);

            // Assigning here also undoes the doubling applied for the incandescent paint on the
            // previous hit.
            instantiatedBulletHoleObject.colorDetails.colorSize = originalBulletHoleSize * bulletHolesSizeVariation.SetWithRandomValue();
            texturePaintScript.uvCoordsToPaint = _hit.textureCoord;
            // addColor is true only around the forced update, so the actor paints only when a
            // decal is requested.
            instantiatedBulletHoleObject.colorDetails.addColor = true;
            instantiatedBulletHoleObject.colorDetails.colorMaskTexture = originalTexteBulletHole;
            texturePaintScript.ForceColorUpdate();
            instantiatedBulletHoleObject.colorDetails.addColor = false;

            #region Incandescence Paint
            if (QualitySettingsConfigurator.Instance.UseIncandescenceEffect)
            {
                secondaryTexturePaint.uvCoordsToPaint = _hit.textureCoord;
                // The glowing mark is twice the size of the hole itself.
                instantiatedBulletHoleObject.colorDetails.colorSize *= 2f;
                instantiatedBulletHoleObject.colorDetails.addColor = true;
                instantiatedBulletHoleObject.colorDetails.colorMaskTexture = bulletHoleTextureHOT;
                secondaryTexturePaint.ForceColorUpdate();
                instantiatedBulletHoleObject.colorDetails.addColor = false;
            }
            #endregion
        }
        // Disabled again whether or not the ray hit.
        colliderForTexturePaint.enabled = false;
    }

    public void InitializeTextures(Material mat)
    {
        // Reads both textures from the skinned mesh's own material.
        InitializeTextures(skinnedMesh.material.mainTexture, skinnedMesh.material.GetTexture("_SelfIllum"));
    }

    public void InitializeTextures(Texture _mainTexture, Texture _illum)
    {

        if (texturePaintScript == null)
            InitializeGoreSystem();

        texturePaintScript.materialTextureSlot = "_MainTex";
        texturePaintScript.rendererToUse = skinnedMesh;
        texturePaintScript.useColorDissipation = false;
        // The paint resolution follows the main texture; a 1024-wide texture gives 1024.
        texturePaintScript.resolution = _mainTexture.width;
        texturePaintScript.useStartColorTexture = true;
        if (_mainTexture is RenderTexture)
        {
            texturePaintScript.startingColorTextureSource = _mainTexture;
            texturePaintScript.Initialize(null, false);
        }
        else
        {
            texturePaintScript.startingColorTextureSource = _mainTexture;
            texturePaintScript.Initialize(null, false);
        }
        texturePaintScript.ChangeColorDissipationBool(false);
        texturePaintScript.SetColorSyncWithUpdate(false);

        texturePaintScript.SetColorUpdateFPS(0f);
        if (QualitySettingsConfigurator.Instance.UseIncandescenceEffect)
        {
            secondaryTexturePaint.materialTextureSlot = "_SelfIllum";
            secondaryTexturePaint.rendererToUse = skinnedMesh;
            // The self-illumination painter always works at 256.
            secondaryTexturePaint.resolution = 256;
            secondaryTexturePaint.useColorDissipation = true;
            secondaryTexturePaint.useStartColorTexture = true;
            if (_illum is RenderTexture)
            {
                secondaryTexturePaint.Initialize(_illum as RenderTexture, true);
            }
            else
            {
                secondaryTexturePaint.startingColorTextureSource = (Texture2D)_illum;
                secondaryTexturePaint.Initialize(null, true);
            }
            if (Application.isEditor)
            {
                // The editor uses half the fade strength used in builds.
                secondaryTexturePaint.ChangeColorDissipationStrength(0.025f);
            }
            else
            {
                secondaryTexturePaint.ChangeColorDissipationStrength(0.05f);
            }
            secondaryTexturePaint.ChangeColorDissipationBool(true);
            // Glow paint fades toward transparent black.
            secondaryTexturePaint.ChangeColorDissipateTo(new Color(0f, 0f, 0f, 0f));
            secondaryTexturePaint.SetColorUpdateFPS(0.02f);
            secondaryTexturePaint.SetColorSyncWithUpdate(false);
        }

        // Invoke finds the method by name, so DelayedInitialize must keep that name.
        Invoke("DelayedInitialize", 0.3f);
    }

    private void DelayedInitialize()
    {
        // Casts straight down from 3 units above the object's origin.
        ShowDecal(transform.position + Vector3.up * 3f, Vector3.up);
    }

    /// <summary>
    /// Adds the painters and instantiates the single paint actor, caching the prefab's mask and
    /// size that ShowDecal starts from on every hit.
    /// </summary>
    private void InitializeGoreSystem()
    {
        texturePaintScript = meshObjectForTexturePaint.AddComponent<TexturePaintScript>();
        if (QualitySettingsConfigurator.Instance.UseIncandescenceEffect)
        {
            secondaryTexturePaint = meshObjectForTexturePaint.AddComponent<TexturePaintScript>();
        }

        GameObject _gameObject = Instantiate(bulletHoleObject.gameObject) as GameObject;
        instantiatedBulletHoleObject = _gameObject.GetComponent<TexturePaintInfluenceActor>();
        transformBulletHoleObject = _gameObject.GetComponent<Transform>();
        originalTexteBulletHole = instantiatedBulletHoleObject.colorDetails.colorMaskTexture;
        originalBulletHoleSize = instantiatedBulletHoleObject.colorDetails.colorSize;
    }
}
