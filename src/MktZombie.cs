/*
 * Builds and animates the preview zombie: a body prefab instantiated under this object, plus one
 * MktItemBase per category slot, held in parallel arrays indexed by category. Apply looks up an
 * item's asset prefab and hands this zombie to the new instance. SetBody swaps the body and
 * reapplies the other slots' definitions in category order. ApplySavedData, RevertToSaved and
 * ApplyNetworkString rebuild the slots from saved data or from a '|'-separated list of names. Each
 * frame, UpdateAnimState advances a six-step cycle whenever no clip and no virus effect is
 * playing. The slot arrays are created in Start.
 */
using UnityEngine;

public class MktZombie : MonoBehaviour {
	
	public string m_bodyMktName;
	
	/// <summary>
	/// These clips are added to every body in SetBody. DestroyZombie destroys the clips whose names
	/// match these entries when the body is removed.
	/// </summary>
	public AnimClipEntry[] m_commonAnimations;
	
	[System.Serializable]
	public class AnimClipEntry
	{
		public string name;
		public AnimationClip anim;
	};
	
	public GameObject m_zombie;
	public Animation m_zombieAnim;
	public GameObject m_mesh;
	public GameObject m_skeleton;
	
	const string ms_animIdle = "CZ_generic_idle";
	
	[HideInInspector]
	MktItemCatalogue.ItemDefinition [] m_appliedDefs;	// indexed by category
	[HideInInspector]
	MktItemBase[] m_appliedItems;	// indexed by category
	
	int m_animState;
	
	/// <summary>
	/// Slot 1 of m_appliedItems is read as the virus item.
	/// </summary>
	MktItemBase Virus
	{
		get
		{
			return m_appliedItems[ 1 ];
		}
	}
	
	/// <summary>
	/// True only while the virus item's FSM has a MktItemFinished bool that is still false. A
	/// missing item, FSM or variable counts as not playing.
	/// </summary>
	bool VirusPlaying
	{
		get
		{
			return Virus != null && Virus.m_fsm != null && 
				Virus.m_fsm.Fsm.GetFsmBool("MktItemFinished") != null &&
				!Virus.m_fsm.Fsm.GetFsmBool("MktItemFinished").Value;
		}
	}
	
	bool m_bStarted;
	// setup zombies and save state if nto already setup
	public bool m_bApplySaveOnEnable;
	void Start()
	{
		// The guard stops a second Start, reached through OnEnable, from replacing arrays that are
		// already filled.
		if( !m_bStarted )
		{
			m_appliedDefs = new MktItemCatalogue.ItemDefinition[ 3 ];
			m_appliedItems = new MktItemBase[ 3 ];
		}
		
		m_bStarted = true;
		
		if( m_bApplySaveOnEnable )
		{
			ApplySavedData();
		}
	}
	
	void OnEnable()
	{
		if( m_bApplySaveOnEnable )
		{
			Start();
		}
	}
	
	void OnDestroy()
	{
		// clean up
		DestroyZombie();
		m_zombie = null;
		m_mesh = null;
		m_skeleton = null;
		m_appliedDefs = null;
		m_appliedItems = null;
	}
	
	void DestroyZombie()
	{
		if(m_zombie == null) return;
		
		
		// Only clips whose state name matches a common-animation entry are destroyed, and this
		// happens before the body object itself is destroyed.
		foreach(AnimationState animation in m_zombieAnim)
		{
			bool bInCommon = false;
			foreach (AnimClipEntry entry in m_commonAnimations) {
				if( entry.name != animation.name )
					continue;
				
				bInCommon = true;
				break;
			}
			
			if( !bInCommon )
				continue;
			
			Destroy( animation.clip );
		}
		
		Destroy(m_zombie);
	}
	
	void Update()
	{ 
		UpdateAnimState();
		
		// Reapplied every frame so that objects parented under this one after setup also take its
		// layer.
		Util_GameObject.SetLayerRecursively(gameObject, gameObject.layer);
	}
	
	void UpdateAnimState()
	{
		// Waits while any clip or the virus effect is running, so each step starts only after the
		// previous one has finished.
		if( m_zombieAnim == null || m_zombieAnim.isPlaying || VirusPlaying )
			return;
		
		switch( m_animState )
		{
		case 0: // idle
			m_zombieAnim.Play( ms_animIdle );
			break;
		case 1: // virus
			// When the virus FSM is not ready yet, the state does not advance, so the virus step
			// is retried next frame.
			if( !PlayVirus() )
				return;
			break;
		case 2: // idle2
			m_zombieAnim.Play( ms_animIdle );
			break;
		case 3: // idle3
			m_zombieAnim.Play(ms_animIdle);
			break;
		case 4: // custom
			PlaySpecialIdle();
			break;
		case 5: // idle (default)
			m_zombieAnim.Play(ms_animIdle);
			break;
		}
		
		// Example: from state 5 the next state is (5+1)%6 = 0, so the sequence idle, virus, idle,
		// idle, special idle, idle repeats.
		m_animState = (m_animState + 1) % 6;
	}
	
	// virus follows idle, so this makes us go straight into virus anim
	public void JumpStateToVirus() {
		m_animState = 1;
		if( m_zombieAnim )
		{
			m_zombieAnim.Stop();
		}
	}
	
	bool PlayVirus()
	{
		if( Virus == null )
		{
			// if no virus, play idle instead
			PlaySpecialIdle();
			return true;
		}
		
		if( Virus.m_fsm == null ) {
			// still haven't instantiated virus playmaker
			return false;
		}
		
		Virus.m_fsm.Fsm.Event( "MKTITEM_START" );
		
		return true;
	}
	
	void PlaySpecialIdle()
	{
		string idleAnim = ms_animIdle;
		
		// Keeps the last clip, in the Animation's enumeration order, whose name contains "idle"
		// but is not the generic idle. If there is none, it falls back to the generic idle.
		foreach( AnimationState animation in m_zombieAnim )
		{
			if( animation.name == ms_animIdle || animation.name.IndexOf( "idle" ) < 0 )
				continue;
			
			idleAnim = animation.name;
		}
		
		m_zombieAnim.Play( idleAnim );
	}
	
	public void ClearItem( MktItemCatalogue.eCategory cat ) {
		int icat = (int) cat;
		
		// Clear all applied entries in cat
		if( m_appliedItems[ icat ] != null ) {
			m_appliedItems[ icat ].Cleanup();
			m_appliedItems[ icat ] = null;
		}
		
		m_appliedDefs[ icat ] = null;
	}
	
	// clears body too!
	public void ClearApplied() {
		for( int icat = 0; icat < 3; icat++ ) {
			
			if( icat >= m_appliedItems.Length || icat >= m_appliedDefs.Length )
				continue;
		
			if( m_appliedItems[ icat ] != null ) {
				m_appliedItems[ icat ].Cleanup();
			}
			m_appliedItems[ icat ] = null;
		
			m_appliedDefs[ icat ] = null;
		}
	}
	
	public void ApplySavedData() {
		
		// Each slot's saved definition goes through Apply, which skips null entries and items
		// whose required body differs from the current one.
		ClearApplied();
		
		for( int icat = 0; icat < 3; icat++ ) {
			
			MktItemCatalogue.eCategory cat = (MktItemCatalogue.eCategory) icat;
			
			MktItemCatalogue.ItemDefinition def = MktZombieSave.GetAppliedItem( cat );
			
			Apply( def );
		}
	}
	
	public void ApplyNetworkString( string packedNames ) {
		ClearApplied();
		
		// Names with no matching definition are logged and skipped; the rest are applied in the
		// order they appear.
		string [] names = packedNames.Split( '|' );
		
		foreach( string itemName in names ) {
			MktItemCatalogue.ItemDefinition def = SingletonResource<MktItemAssetsManager>.Instance.FindDefByInternalName( itemName );
			if( def == null ) {
				Debug.LogError( "Unknown market item " + itemName );
				continue;
			}
			
			Apply( def );
		}
	}
	
	public void Apply( MktItemCatalogue.ItemDefinition def )
	{
		if( def == null ) {
			return;
		}
		
		// An item tied to a specific body is ignored unless that body is current; an empty
		// requirement fits any body. A BODY item records its own name as the current body before
		// it is instantiated.
		if( def.requiredBodyName != string.Empty && def.requiredBodyName != m_bodyMktName ) {
			return;
		}
		
		if( def.cat == MktItemCatalogue.eCategory.BODY ) {
			m_bodyMktName = def.internalName;
		}
		
		ClearItem( def.cat );
		
		int cat = (int) def.cat;
		m_appliedDefs[ cat ] = def;

		GameObject prefab = SingletonResource<MktItemAssetsManager>.Instance.GetMktItemAsset( def );
		
		if( prefab != null )
		{
			GameObject go = Instantiate(prefab) as GameObject;
			MktItemBase mktItem = go.GetComponent<MktItemBase>();
			// ApplyTo receives the item's internal name and this zombie. The slot keeps the
			// instance so that ClearItem can call Cleanup on it later.
			mktItem.ApplyTo( def.internalName, this );
			m_appliedItems[ cat ] = mktItem;
		}
	}
	
	public void RevertItemToSaved( MktItemCatalogue.eCategory cat ) {
		MktItemCatalogue.ItemDefinition itemDef = MktZombieSave.GetAppliedItem( cat );

		// already revertedd
		if( m_appliedDefs[(int)cat] == itemDef ) {
			return;
		}
		
		ClearItem( cat );
		Apply( itemDef );
	}
	
	// revert all to saved items
	public void RevertToSaved()
	{
		// start with body
		for( int icat = 0; icat < 3; icat++ ) {
			
			MktItemCatalogue.eCategory cat = (MktItemCatalogue.eCategory) icat;
			RevertItemToSaved( cat );
		}
	}
	
	public void SetBody( string bodyMktName, GameObject prefabBody ) {
		// This is the path that creates m_zombie and m_zombieAnim; until it runs, UpdateAnimState
		// does nothing.
		DestroyZombie();
		
		m_bodyMktName = bodyMktName;
		
		m_zombie = Instantiate( prefabBody, transform.position, transform.rotation ) as GameObject;
		
		m_zombie.transform.parent = transform;
		m_zombie.transform.localScale = new Vector3( 1, 1, 1 );
		
		Util_GameObject.SetLayerRecursively( m_zombie, gameObject.layer );
		
		Animation anim = m_zombie.GetComponent<Animation>();
		foreach( AnimClipEntry entry in m_commonAnimations ) {
			anim.AddClip( entry.anim, entry.name );
		}
		anim.Stop();
		// Resetting to state 0 restarts the cycle at idle for the new body.
		m_animState = 0;
		
		m_zombieAnim = anim;
		
		// The Bip01 child and the first SkinnedMeshRenderer found become the skeleton and mesh
		// references.
		m_skeleton = m_zombie.transform.FindChild("Bip01").gameObject;
		m_mesh = m_zombie.transform.GetComponentInChildren( typeof( SkinnedMeshRenderer ) ).gameObject;
		
		// apply items to body in right order
		for( int icat = 0; icat < 3; icat++ ) {
			
			MktItemCatalogue.eCategory cat = (MktItemCatalogue.eCategory) icat;
			if( cat == MktItemCatalogue.eCategory.BODY ) {
				continue;
			}
			
			// Reapplies the stored definitions so each non-body slot is rebuilt on the new body,
			// subject to Apply's required-body check.
			Apply( m_appliedDefs[ icat ] );
		}
		
		// Kick off animating again
		UpdateAnimState();
	}
}
