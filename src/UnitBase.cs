/*
 * Base of every human and infected unit. It holds health and takes damage (direct, per second,
 * and fire per second scaled by m_fireDmgMult); at zero health it dies, spawning m_DeathFX and
 * handing its mesh back to the UnitAssetRegistry before the object goes, unless a SelfDestruct on
 * the unit does that later. Awake fetches the unit's visual from the registry (units that wake
 * before the level is set up wait for UnitAssetRegistry.SetupExisting). Animation goes to the
 * legacy Animation on the mesh, or to the EZ sprite when the visual is one. While enabled and a
 * HUD exists it keeps an overhead icon (a holder from the HUD's m_iconSpritePrefab around an icon
 * from GiveMeAnOverheadIcon) and, when asked, a health bar from m_healthBarPrefab; disabling the
 * unit gives both back.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitBase : MonoBehaviour
{
    public const int UNIT_LAYER = HumanBase.HUMAN_LAYER | InfectedBase.INFECTED_LAYER | InfectedBase.GIANT_LAYER;

    public enum VisualStyle { NORMAL, RAGE, PLACEMENT_OK, PLACEMENT_BAD };
    public enum UnitType { Human, Infected };

    static readonly Color RAGE_TINT = new Color(1.0f, 0.45f, 0.45f);
    static readonly Color PLACEMENT_OK_TINT = new Color(0.5f, 1.0f, 0.5f);
    static readonly Color PLACEMENT_BAD_TINT = new Color(1.0f, 0.25f, 0.25f);

    public float m_Health = 100f;
    [HideInInspector]
    public float m_currHealth;
    public float m_TurnSpeed = 5f;
    public float m_fireDmgMult = 1f;

    public string m_assetRegistryID = string.Empty;
    public int m_iconID;
    public LocalizedString m_unitName = new LocalizedString();
    public LocalizedString m_unitDesc = new LocalizedString();

    public GameObject m_OnFireFX;
    public GameObject m_DeathFX;
    public GameObject m_healthBarPrefab;

    protected Vector3 m_HUDPos;
    protected SpriteRoot m_iconSprite;
    protected GameObject m_iconHolder;
    protected HUDHealthBar m_unitBars;
    protected AutoSpriteBase m_unitSpriteAnim;

    private GameObject m_meshInstance;
    private Animation m_anim;
    private Flaming m_flaming;
    private bool m_bVisible;
    private bool m_bHUDItemsMade;
    private string m_spriteAnimName;
    private string m_queuedSpriteAnim;

    private VisualStyle m_visualStyle = VisualStyle.NORMAL;
    private List<Material> m_tintMaterials = new List<Material>();
    private List<Color> m_tintBaseColors = new List<Color>();

    public float NormalizedHealth { get { return m_currHealth / m_Health; } }
    public string UnitName { get { return m_unitName; } }
    public Flaming IsOnFire { get { return m_flaming; } }
    public Vector3 HUDPos { get { return m_HUDPos; } }
    public bool IsSprite { get { return m_unitSpriteAnim != null; } }
    public bool IsVisible { get { return m_bVisible; } }
    public bool IsMeshOn { get { return m_meshInstance != null && m_meshInstance.active; } }
    public Animation AnimComponent { get { return m_anim; } }

    public virtual void Awake()
    {
        m_currHealth = m_Health;

        // units already in the scene wait until the level has set up the registry
        if (LevelSetup.theLevel == null)
        {
            UnitAssetRegistry.m_existingObjectDel += SetupMeshes;
        }
        else
        {
            SetupMeshes();
        }
    }

    public virtual void Start()
    {
    }

    public virtual void OnEnable()
    {
    }

    public virtual void OnDisable()
    {
        ReleaseHUDItems();
    }

    public virtual void OnDestroy()
    {
        ReleaseHUDItems();

        m_OnFireFX = null;
        m_DeathFX = null;
        m_healthBarPrefab = null;
        m_unitSpriteAnim = null;
        m_meshInstance = null;
        m_anim = null;
        m_flaming = null;
        m_tintMaterials = null;
        m_tintBaseColors = null;
    }

    public virtual void Update()
    {
        HUDManager hud = HUDManager.Hud;
        if (hud != null)
        {
            if (!m_bHUDItemsMade)
            {
                m_bHUDItemsMade = true;
                GenerateHUDItems();
            }

            UpdateHUDPosition();

            if (m_iconSprite != null)
            {
                UpdateHUDIcon(hud.m_HUDIconColor);
            }
        }

        if (m_unitSpriteAnim != null && m_queuedSpriteAnim != null && !m_unitSpriteAnim.IsAnimating())
        {
            PlayAnim(m_queuedSpriteAnim);
        }
    }

    #region HEALTH

    public virtual void TakeDamage(float amount, UnitBase instigator)
    {
        ApplyDamage(amount, instigator);
    }

    public virtual void TakeDamagePerSecond(float amount, UnitBase instigator)
    {
        ApplyDamage(amount * Time.deltaTime, instigator);
    }

    public virtual void TakeFireDamagePerSecond(float amount, UnitBase instigator)
    {
        ApplyDamage(amount * m_fireDmgMult * Time.deltaTime, instigator);
    }

    // not virtual, so the per-second forms don't pass through a subclass's TakeDamage as well
    private void ApplyDamage(float amount, UnitBase instigator)
    {
        if (m_currHealth <= 0f)
        {
            return;
        }

        m_currHealth -= amount;
        if (m_currHealth <= 0f)
        {
            m_currHealth = 0f;
            Die(instigator);
        }
    }

    public void Heal(float amount)
    {
        m_currHealth = Mathf.Min(m_Health, m_currHealth + amount);
    }

    public void OverrideHealth(float health)
    {
        m_Health = health;
        m_currHealth = health;
    }

    public virtual void Die(UnitBase instigator)
    {
        m_currHealth = 0f;

        if (m_DeathFX != null)
        {
            Instantiate(m_DeathFX, transform.position, transform.rotation);
        }

        // a SelfDestruct on the unit hands the meshes back itself when its time is up
        if (GetComponent<SelfDestruct>() == null)
        {
            ReturnMeshesAndDestroy();
        }
    }

    public virtual void SetOnFire(Flaming flames)
    {
        if (m_flaming != null && m_flaming != flames)
        {
            Destroy(m_flaming.gameObject);
        }
        m_flaming = flames;
    }

    public virtual void AttackCallback(GameObject fxPrefab)
    {
    }

    public float GetRadius()
    {
        SphereCollider sphere = collider as SphereCollider;
        if (sphere != null)
        {
            return sphere.radius;
        }

        BoxCollider box = collider as BoxCollider;
        if (box != null)
        {
            return Mathf.Max(box.extents.x, box.extents.z);
        }

        return 0f;
    }

    #endregion

    #region MESHES

    private void SetupMeshes()
    {
        if (this == null)
        {
            return;
        }

        InstantiateMeshes();

        m_anim = GetMeshXF().GetComponentInChildren<Animation>();
        m_unitSpriteAnim = GetMeshXF().GetComponentInChildren<AutoSpriteBase>();
        StoreRenderers();
    }

    public virtual void InstantiateMeshes()
    {
        if (m_meshInstance != null || string.IsNullOrEmpty(m_assetRegistryID))
        {
            return;
        }

        UnitAssetRegistry registry = SingletonResource<UnitAssetRegistry>.Instance;
        m_meshInstance = registry.CreateMeshFor(m_assetRegistryID);

        Transform meshXF = m_meshInstance.transform;
        Quaternion rot = meshXF.rotation;
        meshXF.parent = transform;
        meshXF.localPosition = registry.m_assetOffset;
        meshXF.localRotation = rot;
    }

    public Transform GetMeshXF()
    {
        return (m_meshInstance != null) ? m_meshInstance.transform : transform;
    }

    public void ReturnMeshesAndDestroy()
    {
        if (m_meshInstance != null)
        {
            if (m_visualStyle != VisualStyle.NORMAL)
            {
                SetVisualStyle(VisualStyle.NORMAL);
            }
            SingletonResource<UnitAssetRegistry>.Instance.ReturnMesh(m_meshInstance);
            m_meshInstance = null;
        }

        Destroy(gameObject);
    }

    public void StoreRenderers()
    {
        VisualStyle style = m_visualStyle;
        if (style != VisualStyle.NORMAL)
        {
            SetVisualStyle(VisualStyle.NORMAL);
        }

        m_tintMaterials.Clear();
        m_tintBaseColors.Clear();
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            foreach (Material m in r.materials)
            {
                if (m.HasProperty("_Color"))
                {
                    m_tintMaterials.Add(m);
                    m_tintBaseColors.Add(m.color);
                }
            }
        }

        if (style != VisualStyle.NORMAL)
        {
            SetVisualStyle(style);
        }
    }

    public void SetVisualStyle(VisualStyle style)
    {
        m_visualStyle = style;

        Color tint = Color.white;
        switch (style)
        {
            case VisualStyle.RAGE:
                tint = RAGE_TINT;
                break;
            case VisualStyle.PLACEMENT_OK:
                tint = PLACEMENT_OK_TINT;
                break;
            case VisualStyle.PLACEMENT_BAD:
                tint = PLACEMENT_BAD_TINT;
                break;
        }

        for (int i = 0; i < m_tintMaterials.Count; ++i)
        {
            Material m = m_tintMaterials[i];
            if (m == null)
            {
                continue;
            }

            // alpha is left alone: the infected fade themselves in through it
            Color baseColor = m_tintBaseColors[i];
            m.color = new Color(baseColor.r * tint.r, baseColor.g * tint.g, baseColor.b * tint.b, m.color.a);
        }
    }

    #endregion

    #region ANIMATION

    public void OverrideSpriteAnim(AutoSpriteBase sprite)
    {
        m_unitSpriteAnim = sprite;
    }

    public void PlayAnim(string animName)
    {
        if (m_unitSpriteAnim != null)
        {
            if (m_unitSpriteAnim.GetAnim(animName) == null)
            {
                return;
            }
            m_queuedSpriteAnim = null;
            m_spriteAnimName = animName;
            m_unitSpriteAnim.PlayAnim(animName);
            return;
        }

        if (m_anim != null && m_anim[animName] != null)
        {
            m_anim.Play(animName);
        }
    }

    public void CrossFadeAnim(string animName)
    {
        if (m_unitSpriteAnim != null)
        {
            if (!IsAnimPlaying(animName))
            {
                PlayAnim(animName);
            }
            return;
        }

        if (m_anim != null && m_anim[animName] != null)
        {
            m_anim.CrossFade(animName);
        }
    }

    public void CrossFadeQueuedAnim(string animName, float fadeLength)
    {
        if (m_unitSpriteAnim != null)
        {
            // sprites can't blend: the queued one starts when the current one ends (see Update)
            if (m_unitSpriteAnim.GetAnim(animName) == null)
            {
                return;
            }
            if (m_unitSpriteAnim.IsAnimating())
            {
                m_queuedSpriteAnim = animName;
            }
            else
            {
                PlayAnim(animName);
            }
            return;
        }

        if (m_anim != null && m_anim[animName] != null)
        {
            m_anim.CrossFadeQueued(animName, fadeLength);
        }
    }

    public bool IsAnimPlaying(string animName)
    {
        if (m_unitSpriteAnim != null)
        {
            return m_spriteAnimName == animName && m_unitSpriteAnim.IsAnimating();
        }

        return m_anim != null && m_anim.IsPlaying(animName);
    }

    public float GetAnimLength(string animName)
    {
        if (m_unitSpriteAnim != null)
        {
            UVAnimation uvAnim = m_unitSpriteAnim.GetAnim(animName);
            return (uvAnim != null) ? uvAnim.GetDuration() : 0f;
        }

        if (m_anim != null)
        {
            AnimationState state = m_anim[animName];
            if (state != null)
            {
                return state.length;
            }
        }
        return 0f;
    }

    #endregion

    #region HUD

    public virtual void GenerateHUDItems()
    {
        HUDManager hud = HUDManager.Hud;
        m_bHUDItemsMade = true;
        if (hud == null || m_iconSprite != null)
        {
            return;
        }

        UnitType unitType = (this is InfectedBase) ? UnitType.Infected : UnitType.Human;

        m_iconHolder = Instantiate(hud.m_iconSpritePrefab) as GameObject;
        m_iconHolder.transform.parent = hud.transform;
        m_iconHolder.transform.localRotation = Quaternion.identity;

        AutoSpriteBase icon = hud.GiveMeAnOverheadIcon(m_iconID, unitType);
        HUDManager.SetIconImage(icon, m_iconID, unitType);
        icon.transform.parent = m_iconHolder.transform;
        icon.transform.localPosition = Vector3.zero;
        icon.transform.localRotation = Quaternion.identity;
        m_iconSprite = icon;

        UpdateHUDPosition();
        m_iconHolder.transform.localPosition = m_HUDPos;
    }

    public void MakeHealthBar()
    {
        if (m_unitBars != null || m_healthBarPrefab == null)
        {
            return;
        }

        GameObject bars = Instantiate(m_healthBarPrefab) as GameObject;
        m_unitBars = bars.GetComponent<HUDHealthBar>();
        m_unitBars.SetLinkedUnit(this);
    }

    public void UpdateHUDPosition()
    {
        if (Camera.main == null)
        {
            return;
        }

        m_HUDPos = HUDManager.WorldToHUDPosition(transform.position);
        m_bVisible = HUDManager.Hud != null && HUDManager.Hud.IsVisibleInHUD(m_HUDPos);
    }

    public virtual void UpdateHUDIcon(Color color)
    {
        if (m_iconHolder != null)
        {
            m_iconHolder.transform.localPosition = m_HUDPos;
        }
        m_iconSprite.SetColor(color);
    }

    private void ReleaseHUDItems()
    {
        if (m_iconSprite != null)
        {
            if (HUDManager.Hud != null)
            {
                HUDManager.Hud.ReturnIcon(m_iconSprite);
            }
            m_iconSprite = null;
        }

        if (m_iconHolder != null)
        {
            Destroy(m_iconHolder);
        }
        m_iconHolder = null;

        if (m_unitBars != null)
        {
            Destroy(m_unitBars.gameObject);
        }
        m_unitBars = null;

        m_bHUDItemsMade = false;
    }

    #endregion
}
