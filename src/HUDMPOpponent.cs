/*
 * Shows one multiplayer opponent: name, platform frame, funds coloured by who leads, VIP
 * alive/dead icons and a minimap of that opponent's units. SetupOpponent binds the panel to a
 * player number, and Update does nothing until then. Update reads the opponent's unit records from
 * the local NetPlayer. It refreshes the score when funds or dead VIP counts change, and
 * repositions pooled icons only when new unit data has arrived. The attack callbacks show a
 * button; pressing it sends the chosen attack type at this opponent through MPAttacks.
 */
using UnityEngine;

public class HUDMPOpponent : SimpleSprite
{
	public GameObject m_unitIcon;
	public UIButton m_button;
	public SpriteText m_opponentNameLabel;
	public SpriteText m_opponentScoreLabel;
	public Renderer m_frameRenderer;		// renderer with the material to change out for the logo
	
	public Texture2D m_iPhoneFrame;
	public Texture2D m_iPadFrame;
	public Texture2D m_PCFrame;
	
	public PackedSprite[] m_vipIcons;
	
	private int m_MPPlayerNum = -1;			// inited to BAD value to prevent usage before init
	private int m_lastFunds;
	private int m_myLastFunds;
	
	private AutoSpriteBase[] m_icons;
	private Transform[] m_iconXFs;
	private int m_attackType;
	
	private Vector3 m_cameraOffset;
	private float m_scale;
	
	public float m_xLimit = 18f;
	public float m_yLimit = 13f;
	
	private int m_cacheLastNumDeadVIPs=0;
	
	public override void Start()
	{
		// These arrays must hold at least MAX_NET_UNITSPERPLAYER slots, since CreateIcons and
		// Update index them up to that limit.
		m_icons = new PackedSprite[100];
		m_iconXFs = new Transform[100];
		m_button.gameObject.active = false;
		
		for (int x = 0; x < LevelSetup.theLevel.GetVIPCount() && x < m_vipIcons.Length; x++)
		{
			m_vipIcons[x].gameObject.SetActiveRecursively(true);
			m_vipIcons[x].PlayAnim("alive");
		}
		// Icons past the level's VIP count are hidden; if the VIP count is at least the icon
		// count, this loop does not run.
		for (int x = LevelSetup.theLevel.GetVIPCount(); x < m_vipIcons.Length; x++){
			m_vipIcons[x].gameObject.SetActiveRecursively(false);
		}
		
		m_cameraOffset = LevelSetup.theLevel.LevelTopCenter;
		// The scale is inversely proportional to the level's top-centre height: at height 150 it
		// is 0.17, and at 300 it is 0.085.
		m_scale = 0.17f / (m_cameraOffset.y / 150f);		// queue up using the built in linear perspective given the cam setup
	}
	
	private void CreateIcons()
	{
		Transform parentTx = this.transform;
		Vector3 scale = new Vector3(1f, 1f, 1f);
		for (int i = 0; i < NetUnitsData.MAX_NET_UNITSPERPLAYER; i++)
		{
			GameObject go = Instantiate(m_unitIcon) as GameObject;	// local variable since only being used to create an instance
			m_icons[i] = go.GetComponent<AutoSpriteBase>();
			HUDManager.SetIconImage(m_icons[i], 0, UnitBase.UnitType.Infected);
			m_icons[i].gameObject.active = false;
			m_iconXFs[i] = go.transform;
			m_iconXFs[i].parent = parentTx;
			m_iconXFs[i].localScale = scale;
		}
	}
	
	public void SetupOpponent(NetPlayer.PlayerRec rec)
	{	
		m_MPPlayerNum = rec.number;
		m_opponentNameLabel.Text = rec.name;
		switch ((OnlineUtility.ePlatform)rec.clientType)
		{
		case OnlineUtility.ePlatform.PC:
			m_frameRenderer.material.SetTexture("_MainTex", m_PCFrame);
			break;
		case OnlineUtility.ePlatform.iPhone:
			m_frameRenderer.material.SetTexture("_MainTex", m_iPhoneFrame);
			break;
		case OnlineUtility.ePlatform.iPad:
			m_frameRenderer.material.SetTexture("_MainTex", m_iPadFrame);
			break;
		}
	
	}

	public void SetLevelTexture(Texture2D tex)
	{
		if (tex != null)
		{
			Material mtl = renderer.material;
			mtl.SetTexture("_MainTex", tex);
			Vector2 texSize;
			texSize.x = tex.width;
			texSize.y = tex.height;
			Setup(width, height, Vector2.zero, texSize, mtl);
		}
	}
	
	private void Update()
	{
		if ( PhotonNetwork.PeerState.Disconnected == PhotonNetwork.connectionState  ||  m_MPPlayerNum < 0 ) return;
		
		NetPlayer localPlayer = NetPlayer.LocalPlayer;
		if ( localPlayer == null ) return;		// wait for registration w/ Photon to finished
		
		NetUnitsData.UnitRecords recs = localPlayer.GetPlayerUnitRecords( m_MPPlayerNum );
		NetPlayer.PlayerRec rec = localPlayer.GetPlayerFromNumber( m_MPPlayerNum );
		
		if ( rec == null  ||  recs == null )  return;
		
		// Score text and colour refresh only when the opponent's funds, the local funds or the
		// opponent's dead VIP count change.
		if ( rec.funds != m_lastFunds  ||  SingletonPhotonBehavior<HumanPlacement>.Instance.Funds != m_myLastFunds || recs.numDeadVIPs != m_cacheLastNumDeadVIPs )
		{
			m_cacheLastNumDeadVIPs = recs.numDeadVIPs;
			m_myLastFunds = SingletonPhotonBehavior<HumanPlacement>.Instance.Funds;
			for (int x = 0; x < m_cacheLastNumDeadVIPs && x < m_vipIcons.Length; x++){
				m_vipIcons[x].PlayAnim("dead");
			}
			
			int myDeadVIP = localPlayer.GetPlayerUnitRecords( localPlayer.GetMyPlayerNumber( ) ).numDeadVIPs;
			// Red marks an opponent who is ahead, with fewer dead VIPs than the local player, or
			// the same number and more funds. A tie in both shows green.
			if (recs.numDeadVIPs < myDeadVIP || (recs.numDeadVIPs == myDeadVIP && rec.funds > SingletonPhotonBehavior<HumanPlacement>.Instance.Funds)){
				m_opponentScoreLabel.SetColor(Color.red);
			}else{
				m_opponentScoreLabel.SetColor(Color.green);
			}
			
			m_opponentScoreLabel.Text = rec.funds.ToString();
			m_lastFunds = rec.funds;
		}
		
		// Icons are created lazily on the first update that has valid records.
		if ( m_icons[0] == null )
		{
			CreateIcons();
		}
	
		
		// Quit if there is no new data
		if ( ! recs.m_bNewData )  return;
		// Clearing the flag makes each pushed update get laid out only once.
		recs.m_bNewData = false;

		float scale = m_scale;		// cache off the scale so we don't have to lookup the member each inner loop iter
		Vector3 p;
		p.z = -0.1f;

		for ( int iPI=0; iPI < NetUnitsData.MAX_NET_UNITSPERPLAYER; ++iPI )
		{
			if ( iPI < recs.numUnits )
			{
				NetUnitsData.UnitRecord record = recs.recs[ iPI ];
				Vector2 pos = record.position;
				// The record's y holds world z, so both axes are taken relative to the level's top
				// centre. They are then scaled and clamped to the panel edges at ±m_xLimit and
				// ±m_yLimit.
				p.x = Mathf.Clamp( (pos.x - m_cameraOffset.x) * scale, -m_xLimit, m_xLimit );
				p.y = Mathf.Clamp( (pos.y - m_cameraOffset.z) * scale, -m_yLimit, m_yLimit );
				HUDManager.SetIconImage( m_icons[iPI], record.iconID, (UnitBase.UnitType)record.type );
				
				if ( ! m_icons[iPI].gameObject.active )
				{
					m_icons[iPI].gameObject.active = true;
				}
				
				m_iconXFs[iPI].localPosition = p;
			}
			else
			{
				// Active icons always form a prefix of the array, so the first inactive slot past
				// numUnits ends the loop.
				if ( ! m_icons[ iPI ].gameObject.active )  break;		// if one is not active, the rest of the set will also be inactive
				m_icons[ iPI ].gameObject.active = false;
			}
		}
	}
	
	#region attack button callbacks
	public void AttackSelecting(int attackType){
		m_button.gameObject.active = true;
		m_attackType = attackType;
	}

	public void AttackSelectionEnded(){
		m_button.gameObject.active = false;
	}
	
	public void SelectedForAttack(){
		// send off the message
		Debug.Log("ATTACK! " + m_MPPlayerNum);
		// m_attackType is whatever the last AttackSelecting stored, or 0 if it was never called.
		MPAttacks.inst.SendAttack(m_attackType, m_MPPlayerNum);
		HUDManager.Hud.MPAttackSelected();
	}
	#endregion
}
