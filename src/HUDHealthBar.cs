/*
 * Keeps a health bar, and for human units an upgrade bar, floating above a linked unit in the HUD.
 * Awake parents it under the HUD and records the full and shrunken bar sizes. SetLinkedUnit binds
 * the unit and decides whether the upgrade bar shows. LateUpdate resizes both bars whenever the
 * camera's HUD height ratio changes, and each frame writes health and upgrade progress and moves
 * the bar to the unit's HUD position.
 */
using UnityEngine;

public class HUDHealthBar : MonoBehaviour
{
	public UIProgressBar m_healthBar;
	public UIProgressBar m_upgradeBar;
	public UnitBase m_unit;
	
	public float m_yMinOffset = 2f;
	public float m_yOffset = 10f;
	public float m_blockadeSizeMult = 1.5f;
	
	private SkyCam m_gameCamera;
	
	private float m_lastCamRatio = -1f;
	private Vector2 m_maxBarSize;
	private Vector2 m_minBarSize;
	
	private float m_upgradeBarHeightRatio;
	
	void Awake()
	{
		if(HUDManager.Hud != null)
			transform.parent = HUDManager.Hud.transform;
		else
			Debug.Log("WARNING: creating a healthbar w/ no existing hudmanager!");
		transform.localRotation = Quaternion.identity;
		
		m_maxBarSize = new Vector2(m_healthBar.width, m_healthBar.height);
		// The smallest bar is a third of the authored width and 60% of its height; a 30x5 bar
		// shrinks to 9.9x3 at camRatio 0.
		m_minBarSize = new Vector2(m_maxBarSize.x * 0.33f, m_maxBarSize.y * 0.6f);
		
		// The ratio comes from the authored sizes, so the upgrade bar keeps its proportion to the
		// health bar when LateUpdate rescales both.
		m_upgradeBarHeightRatio = m_upgradeBar.height / m_healthBar.height;
	}
	
	void Start(){
		
	}
	
	public void SetLinkedUnit(UnitBase unit) 
	{
		m_unit = unit;
		if (unit is HumanBase){
			m_upgradeBar.SetColor((unit as HumanBase).m_upgradeBarColor);

		} else {
			m_upgradeBar.gameObject.SetActiveRecursively(false);
		}
	}
	
	public void LateUpdate()
	{
		if(HUDManager.Hud == null)
			return;
		
		if(transform.parent == null){
			transform.parent = HUDManager.Hud.transform;
			transform.localRotation = Quaternion.identity;
		}
		
		// The camera is looked up lazily, and on the frame it is found nothing else updates.
		if(m_gameCamera == null){
			m_gameCamera = FindObjectOfType( typeof( SkyCam ) ) as SkyCam;
			return;
		}
		
		float camRatio = m_gameCamera.m_hudHeightRatio;
		
		// m_lastCamRatio starts at -1, so the first frame with a camera always sizes the bars.
		// While the health bar is hidden the ratio is not recorded, so the resize is retried on a
		// later frame.
		if(m_lastCamRatio != camRatio && m_healthBar.gameObject.active){
			float width = Mathf.Lerp(m_minBarSize.x, m_maxBarSize.x, camRatio);
			float height = Mathf.Lerp(m_minBarSize.y, m_maxBarSize.y, camRatio);
			if(m_unit is HumanBlockade){
				width *= m_blockadeSizeMult;
				height *= m_blockadeSizeMult;
			}
			
			m_healthBar.SetSize(width, height);
			if(m_upgradeBar.gameObject.active)
			m_upgradeBar.SetSize(width, height * m_upgradeBarHeightRatio);
			
			m_lastCamRatio = camRatio;
		}
		
		if(m_unit == null){
			return;
		}
		
		m_healthBar.Value = m_unit.NormalizedHealth;
		Vector3 pos = (Vector3)m_unit.HUDPos;
		// The vertical offset also lerps with the camera ratio; with the defaults 2 and 10, a
		// camRatio of 0.5 lifts the bar 6 units.
		pos.y += Mathf.Lerp(m_yMinOffset, m_yOffset, camRatio);
		pos.z = 9f; 
		transform.localPosition = pos;
		
		HumanBase human = m_unit as HumanBase;
		if (human != null){
			if (m_upgradeBar.gameObject.active != human.IsUpgrading){
				m_upgradeBar.gameObject.SetActiveRecursively(human.IsUpgrading);
			}
			if (human.IsUpgrading) {
				m_upgradeBar.Value = human.NormalizedUpgradeTime;
			}
		}
	}
}
