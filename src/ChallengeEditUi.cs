/*
 * Runs the challenge editor screen. On start it caches the three numeric text fields, reads any
 * challenge saved for the current level and lays out time labels along the timeline. Button
 * presses put the shared HumanPlacement singleton into placement or deletion mode, or save, test,
 * upload or leave. Each frame, the selected unit decides whether the spawn popup is shown.
 * Timeline spawns live in m_spawns, each tied to an emitter gizmo. Save writes a versioned binary
 * record of timers, funds, unit list, every placed HumanBase and its spawns. Load rebuilds
 * editable objects from that record, LoadPlay reads the same field order to build the playable
 * level, and blobs carry the same bytes as Base64 text.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class ChallengeEditUi : MonoBehaviour, IUIButtonResponder
{
	/// <summary>
	/// Written first by Save and compared by both loaders; a record with any other leading integer
	/// is rejected before any other field is read, so any change to the field layout needs a new
	/// value here.
	/// </summary>
	const int VERSION = 4;

    /// <summary>
    /// Every spawn currently on the timeline. Save groups these by m_emitterGizmo, and CreateSpawn
    /// and DestroySpawn keep this list in step with the button objects under the timeline panel.
    /// </summary>
    public List<ChallengeTimelineSpawn> m_spawns = new List<ChallengeTimelineSpawn>();
    public List<ChallengeTimelineSpawn> m_timelineSpawnCloneButtons = new List<ChallengeTimelineSpawn>();

    public GameObject m_prefabVip;
    public GameObject m_prefabEmitterGizmo;
    public GameObject m_prefabEmitter;
    public GameObject m_prefabTaxi;

    public GameObject m_prefabButtonTimelineSpawn;
    public GameObject m_timelinePanel;
    public EmitCreepsGizmo m_selectedEmitterGizmo;

    public UIPanelManager m_blockerPanelManager;

    /// <summary>
    /// Palette of timeline spawn prefabs; CreateSpawn matches a zombie name against each entry's
    /// m_prefabZombie name, and a name not found here creates no spawn.
    /// </summary>
    public GameObject[] m_prefabSpawns;

	private UIButton m_highlightButton;
	public UIButton HighlightButton
	{
		get { return m_highlightButton; }
		// Returns the previous button to NORMAL before marking the new one ACTIVE, so at most one
		// tool button looks pressed; assigning null only clears the current highlight.
		set
		{
			if(m_highlightButton != null)
				m_highlightButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			m_highlightButton = value;
			if(m_highlightButton != null)
				m_highlightButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
		}
	}

    public static ChallengeEditUi Instance { get; set; }

    public UIInventoryIconDrop m_inventoryIconDrop;
    public GameObject[] m_unitIconSlots;

    public GameObject m_timelineTextPrefab;

    public GameObject m_HUDIconPrefab;

    /// <summary>
    /// Base64 challenge record that LoadPlay uses once in place of the local file.
    /// </summary>
    public static string m_nextChallengePayload;

    void Start()
    {
        // Set before Load because Load creates spawns through Instance.CreateSpawn.
        ChallengeEditUi.Instance = this;
        // These fields must be found before Load, which writes saved values into them; Save later
        // parses their text.
        time1Button = GetUIText("time1Button");
        time2Button = GetUIText("time2Button");
        cashButton = GetUIText("cashButton");

        Load();

        // lastly do fancy UI stuff
        CreateTimeText();
    }

    void CreateTimeText()
    {
        // The marker children timeMeasure0 and timeMeasure60 set the timeline scale in panel-local
        // space: one second is a sixtieth of the x distance between them.
        Vector3 t0 = m_timelinePanel.transform.InverseTransformPoint(m_timelinePanel.transform.Find("timeMeasure0").position);
        Vector3 t60 = m_timelinePanel.transform.InverseTransformPoint(m_timelinePanel.transform.Find("timeMeasure60").position);
        // Example: markers at x 0 and x 300 give 5 units per second.
        float measure = (t60.x - t0.x)/60.0f;
        Transform timeTextAttachPoint = m_timelinePanel.transform.Find("timeTextAttachPoint");
        Vector3 ttap = m_timelinePanel.transform.InverseTransformPoint(timeTextAttachPoint.position);
        int secondsPerText = 5;
        int maxSeconds = 600;
        // One label every 5 seconds from 0 to 595, 120 labels in all; at 5 units per second the
        // label for 30 sits 150 units right of the attach point.
        for(int i = 0; i < maxSeconds; i += secondsPerText)
        {
            GameObject textOb = (GameObject)GameObject.Instantiate(m_timelineTextPrefab, Vector3.zero, Quaternion.identity);
            textOb.transform.parent = m_timelinePanel.transform;
            textOb.transform.localPosition = ttap + new Vector3(measure * i, 0.0f, 0.0f);
            // Under a minute only seconds are shown, e.g. "45"; from a minute on it is minutes and
            // zero-padded seconds, so 125 shows "2:05".
            if(i < 60)
                textOb.GetComponent<SpriteText>().Text = string.Format("{0}", i);
            else
                textOb.GetComponent<SpriteText>().Text = string.Format("{0}:{1:00}", i/60, i%60);
        }
    }

    void Update()
    {
        HumanPlacement hp = SingletonPhotonBehavior<HumanPlacement>.Instance;
        if(HighlightButton != null)
        {
            // The highlight lasts only while placement still has a pending unit or is deleting;
            // once neither holds it is cleared, otherwise ACTIVE is set again each frame so the
            // button stays pressed while the tool is in use.
            if(hp.m_pendingUnit == null && !hp.IsDeleting)
            {
                HighlightButton = null;
            }
            else
            {
                HighlightButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
            }
        }

        UpdateEmitterSelection();
    }

    public void UpdateEmitterSelection()
    {
        // Locked mode changes nothing, leaving the popup and selected emitter as they are.
        HumanPlacement hmp = SingletonPhotonBehavior<HumanPlacement>.Instance;
        //if in ready to place mode && we've got a new selection then we want to do some special stuff
        if(hmp.Mode == HumanPlacement.PlacementMode.Locked)
        {
            return;
        }

        HumanBase unit = hmp.GetSelectedUnit();
        EmitCreepsGizmo emitterSelected = null;
        // When the selected unit carries an EmitCreepsGizmo, the spawn popup is brought in at the
        // unit's HUD position and the palette buttons are coloured for that emitter, so spawns
        // dragged from the palette go to it through m_selectedEmitterGizmo.
        if(hmp.Mode == HumanPlacement.PlacementMode.Selected && unit != null)
        {
            emitterSelected = unit.GetComponent<EmitCreepsGizmo>();
        
            if(emitterSelected != null)
            {
                GameObject obj =  GameObject.Find("spawnOptionPanelManager");
                UIPanelManager uipManager = obj.GetComponent<UIPanelManager>();
                uipManager.BringIn("spawnPopupPanel");
                m_selectedEmitterGizmo = emitterSelected;

                GameObject spawnPanel = GameObject.Find("spawnPopupPanel");
                spawnPanel.transform.localPosition = unit.HUDPos;
                ChallengeTimelineSpawn.ColorCloneButtonsBy(m_selectedEmitterGizmo);
            }
        }

        if(emitterSelected != null)
        {
            m_selectedEmitterGizmo = emitterSelected;
        }

        // Any other case (nothing selected, a non-emitter, or a mode other than Selected)
        // dismisses the popup; m_selectedEmitterGizmo keeps its last value, which
        // HandleDroppedTimelineSpawn uses for new spawns.
        if(emitterSelected == null)
        {
            GameObject obj = GameObject.Find("spawnOptionPanelManager");
            UIPanelManager uipManager = obj.GetComponent<UIPanelManager>();
            uipManager.Dismiss();
        }
    }

    public void OnUIButtonPressed(int buttonID)
    {
        HumanPlacement hp = SingletonPhotonBehavior<HumanPlacement>.Instance;
        if((buttonID == 40 || buttonID == 50 || buttonID == 80) && !NumericFieldsValid())
        {
            Debug.Log("Timer and cash fields must be whole numbers");
            return;
        }
        // Button IDs come from the UI buttons. The placement tools highlight their own button and
        // hand a prefab to HumanPlacement's two-step create.
        switch (buttonID)
        {
        case 10: //add spawn
            HighlightButton = GetUIButton("addSpawnButton");
            hp.CreateNewUnitTwoStep(m_prefabEmitterGizmo);        
            break;
        case 11: //add civi
            HighlightButton = GetUIButton("addCiviButton");
            hp.CreateNewUnitTwoStep(m_prefabVip);
            break;
        case 14: //delete
            HighlightButton = GetUIButton("deleteButton");
            hp.StartDeleting();
            break;
        case 20: //add blocker
            HighlightButton = GetUIButton("addBlockerButton");
            hp.CreateNewUnitTwoStep(m_prefabTaxi);
            m_blockerPanelManager.Dismiss();
            break;
        case 40: //save 
            Save();
            break;
        // Saves first so the file at ChallengeDataPath holds the current edits before the same
        // level is loaded for play.
        case 50: // TEST!
            Save();
            LoadingHelpers.LoadWithChallengePlay(Application.loadedLevelName);
            break;
        case 60: // Exit
            LoadingHelpers.ReturnToMain();
            break;
        // The unit icons are rebuilt right after the confirmation, so they show the new selection.
        case 70: //confirm units
            m_inventoryIconDrop.ConfirmUnits();
            UpdateUnitSelectionList();
            break;
        case 80: //publish and upload
            // Save runs first, so the local file and the uploaded payload hold the same bytes.
            Save();
            UploadChallenge();
            break;
        }
    }

    /// <summary>
    /// Clears the first PackedSprite found in each slot, then adds one HUD icon per unit in list
    /// order; units beyond the slot count are not shown and extra slots stay empty.
    /// </summary>
    public void UpdateUnitSelectionList()
    {
        for(int i = 0; i < m_unitIconSlots.Length; ++i)
        {
            GameObject child = m_unitIconSlots[i];
            PackedSprite sprite = child.gameObject.GetComponentInChildren(typeof(PackedSprite)) as PackedSprite;
            if(sprite == null) continue;
            GameObject.Destroy(sprite.gameObject);
        }

        GameObject[] unitsNow = Level_UnitSelection.Instance.GetUnitList();
        for(int i = 0; i < unitsNow.Length && i < m_unitIconSlots.Length; ++i)
        {
            //instantiate child
            GameObject unit = unitsNow[i];
            GameObject slot = m_unitIconSlots[i];

            GameObject icon = (GameObject)GameObject.Instantiate(m_HUDIconPrefab, Vector3.zero, Quaternion.identity);
            icon.GetComponent<UIHudDroppableIcon>().SetItem(unit);
            icon.transform.parent = slot.transform;
            icon.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// One file per level, overwritten by each Save: level "Level1" maps to
    /// persistentDataPath/Level1_challengeData.dat.
    /// </summary>
    public static string ChallengeDataPath()
    {
        string path = string.Format("{0}_challengeData.dat", Application.loadedLevelName);
        return Application.persistentDataPath + "/" + path;
    }

    /// <summary>
    /// Finds the object by name and returns the first UIButton on it or its children; GetUIText
    /// does the same for text fields.
    /// </summary>
    public UIButton GetUIButton(string name)
    {
        GameObject obj = GameObject.Find(name);
        return obj.GetComponentInChildren(typeof(UIButton)) as UIButton;
    }
    public UITextField GetUIText(string name)
    {
        GameObject obj = GameObject.Find(name);
        return obj.GetComponentInChildren(typeof(UITextField)) as UITextField;
    }

    UITextField time1Button;
    UITextField time2Button;
    UITextField cashButton;

    private bool NumericFieldsValid()
    {
        int unused;
        return int.TryParse(time1Button.Text, out unused) && int.TryParse(time2Button.Text, out unused) && int.TryParse(cashButton.Text, out unused);
    }


    /// <summary>
    /// Attaches a new transaction component to this object, registers both callbacks and sends the
    /// player token, level name, a fixed name and the Base64 record; either result is only logged.
    /// </summary>
    public void UploadChallenge()
    {
        EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
        trans.CallbackSuccess = (EvvolorTransaction.CallbackDel)OnUploadChallengeSuccess;
        trans.CallbackFailure = (EvvolorTransaction.CallbackDel)OnUploadChallengeFailure;

        trans.Method = "infected.challenge.createChallenge";
        trans.SetParameter("token", PlayerUser.Instance.Token);
        trans.SetParameter("level", Application.loadedLevelName);
        trans.SetParameter("name", "temp");
        trans.SetParameter("payload", SaveToBlob());
        trans.Call();
    }

    public void OnUploadChallengeSuccess(EvvolorTransaction trans)
    {
        Debug.Log("challenge uploaded");
    }
    public void OnUploadChallengeFailure(EvvolorTransaction trans)
    {
        Debug.Log("challenge upload failed");
    }

    /// <summary>
    /// Serialises into memory and encodes as Base64, so the binary record can travel as a text
    /// parameter and come back through LoadPlayFromBlob.
    /// </summary>
    public string SaveToBlob()
    {
        MemoryStream stream = new MemoryStream();
        Save(stream);

        byte[] bytes = stream.ToArray();
        string base64 = Convert.ToBase64String(bytes);
        return base64;
    }

    public void Save()
    {
        string path = ChallengeDataPath();
        Debug.Log("@ saving challenge to file: " + path);
        // FileMode.Create truncates an existing file, so a shorter record leaves no trailing bytes
        // from an older one.
        using(Stream stream = File.Open(path, FileMode.Create))
        {
            Save(stream);
        }
    }

    /// <summary>
    /// Field order: version, two timers, cash, unit count and names, base count, then per base its
    /// prefab name, x, y, z and yaw, plus, for emitters only, a spawn count and (zombie name, time,
    /// count) triples; both loaders read in exactly this order.
    /// </summary>
    public void Save(Stream stream)
    {
        BinaryWriter bw = new BinaryWriter(stream);
        bw.Write(VERSION);

        // The two timers and the starting cash are stored as ints from the text fields; LoadPlay
        // treats them as time to invasion, time to survive and funds.
        bw.Write(int.Parse(time1Button.Text));
        bw.Write(int.Parse(time2Button.Text));
        bw.Write(int.Parse(cashButton.Text));

        Level_UnitSelection.CreateInstance();
        GameObject[] unitList = Level_UnitSelection.Instance.GetUnitList();
        if(unitList != null)
        {
            bw.Write(unitList.Length);
            foreach(GameObject go in unitList)
            {
                // Only the GameObject name is stored; the loaders turn it back into a prefab
                // through InfectedObjectCatalogue.FindPrefab.
                bw.Write(go.name);
            }
        }
        else
        {
            Debug.LogWarning("No units selected.  TODO: make it not allow continuing w/out selecting units");
            bw.Write(0);
        }

        // Every HumanBase in the scene is written, emitter gizmos included since EmitCreepsGizmo
        // derives from HumanBase; each needs a PrefabInfo component.
        HumanBase[] bases = FindObjectsOfType(typeof(HumanBase)) as HumanBase[];
        bw.Write(bases.Length);
        foreach(HumanBase hb in bases)
        {
            //we're going to use the original prefab object to be the prefab name.
            PrefabInfo pi = hb.GetComponent<PrefabInfo>();
            // The source prefab name is stored rather than the instance name (loaded objects are
            // renamed "A ..."), so the catalogue can find it again.
            bw.Write(pi.m_prefab.name);
            Vector3 pos = hb.transform.position;
            bw.Write(pos.x);
            bw.Write(pos.y);
            bw.Write(pos.z);
            float rotY = hb.transform.eulerAngles.y;
            bw.Write(rotY);
            // Only emitters carry a spawn block, and the loaders decide whether to read one from
            // the stored prefab name, so the gizmo prefab must be the one named
            // EmitterGizmoPrefab.
            EmitCreepsGizmo  ecg = hb.GetComponent<EmitCreepsGizmo>();
            if(ecg != null)
            {
                // Counted in a first pass so the count comes before the entries; e.g. 3 spawns
                // with 2 on this emitter writes 2 followed by two triples, in m_spawns order.
                int spawnCount = 0;
                foreach(ChallengeTimelineSpawn ctsIter in m_spawns)
                {
                    if(ctsIter.m_emitterGizmo != ecg)
                        continue;
                    ++spawnCount;
                }
                bw.Write(spawnCount);
                foreach(ChallengeTimelineSpawn ctsIter in m_spawns)
                {
                    if(ctsIter.m_emitterGizmo != ecg)
                        continue;
                    bw.Write(ctsIter.m_prefabZombie.name);
                    // m_time is written as a float and m_count as an int, matching ReadSingle and
                    // ReadInt32 on load.
                    bw.Write(ctsIter.m_time);
                    bw.Write(ctsIter.m_count);
                }
            }
        }
    }

    public void Load()
    {
        // With no saved file the editor starts empty.
        if(!File.Exists(ChallengeDataPath())) return;

        using(Stream stream = File.Open(ChallengeDataPath(), FileMode.Open))
        {
            Load(stream);
        }
    }

    public void Load(Stream stream)
    {
        BinaryReader br = new BinaryReader(stream);
        int version = br.ReadInt32();
        // A different version leaves the fields and scene untouched.
        if(version != VERSION)
        {
            Debug.Log("Challenge version out of date");
            return;
        }

        time1Button.Text = "" + br.ReadInt32();
        time2Button.Text = "" + br.ReadInt32();
        cashButton.Text = "" + br.ReadInt32();

        int unitCount = br.ReadInt32();
        // A name is at least one byte (its length prefix), so a count larger than the unread bytes
        // cannot be valid and is rejected before the array is allocated; 40 bytes left allows at
        // most 40 names.
        if(!IsCountInRange(br, unitCount, 1))
        {
            Debug.Log("Challenge data is malformed");
            return;
        }
        GameObject[] unitList = new GameObject[unitCount];
        for(int i = 0; i < unitCount; ++i)
        {
            string unitName = br.ReadString();
            unitList[i] = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(unitName);
        }

        Level_UnitSelection.CreateInstance();
        Level_UnitSelection.Instance.SetUnits( unitList);

        //now its time to handle the stuff the player actually put in the game
        int baseCount = br.ReadInt32();
        // 17 is the smallest base entry: a one-byte name prefix plus four 4-byte floats.
        if(!IsCountInRange(br, baseCount, 17))
        {
            Debug.Log("Challenge data is malformed");
            return;
        }
        for(int i = 0; i < baseCount; ++i)
        {
            string prefabName = br.ReadString();
            Vector3 pos;
            pos.x = br.ReadSingle();
            pos.y = br.ReadSingle();
            pos.z = br.ReadSingle();
            float rotY = br.ReadSingle();


            GameObject prefab = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(prefabName);
            if(prefab == null)
            {
                Debug.Log("can't find prefab " + prefabName);
                if(prefabName == "EmitterGizmoPrefab")
                {
                    int skipCount = br.ReadInt32();
                    if(!IsCountInRange(br, skipCount, 9))
                    {
                        Debug.Log("Challenge data is malformed");
                        return;
                    }
                    for(int j = 0; j < skipCount; ++j)
                    {
                        br.ReadString();
                        br.ReadSingle();
                        br.ReadInt32();
                    }
                }
                continue;
            }
            GameObject go = (GameObject)GameObject.Instantiate(prefab, pos, Quaternion.Euler(0.0f, rotY, 0.0f));
            // The "A " prefix marks instances, and PrefabInfo records the catalogue prefab so a
            // later Save writes its name and not the instance name.
            go.name = "A " + prefab.name;
            //keep track of what the prefab was so that we don't lose that info
            //when we instantiate the saved prefab and need to save it again
            PrefabInfo prefabInfo = go.AddComponent(typeof(PrefabInfo)) as PrefabInfo;
            prefabInfo.m_prefab = prefab;

            // In the editor emitters come back as the gizmo prefab, and their spawns are rebuilt
            // on the timeline through CreateSpawn.
            if(prefab.name == "EmitterGizmoPrefab")
            {
                int spawnCount = br.ReadInt32();
                // 9 bytes is the smallest spawn entry: a one-byte name prefix, a 4-byte time and a
                // 4-byte count.
                if(!IsCountInRange(br, spawnCount, 9))
                {
                    Debug.Log("Challenge data is malformed");
                    return;
                }
                for(int j = 0; j < spawnCount; ++j)
                {
                    string prefabZombieName = br.ReadString(); 
                    float time = br.ReadSingle(); 
                    int count = br.ReadInt32();
                    Instance.CreateSpawn(go.GetComponent<EmitCreepsGizmo>(), prefabZombieName, time, count);
                }
            }
        }
        // Icons are rebuilt only after SetUnits, so they show the loaded list.
        UpdateUnitSelectionList();
    }

    public static void LoadPlayFromBlob(string stringRep)
    {
        // Reverses SaveToBlob: Base64 text back to bytes, then read as a play record.
        byte[] rawBytes = Convert.FromBase64String(stringRep);
        MemoryStream memoryStream = new MemoryStream(rawBytes);
        LoadPlay(memoryStream);
    }

    //add niceties to play the challenge
    public static void LoadPlay()
    {
        // A pending server payload takes precedence over the local file and is cleared after one
        // use, so the next load falls back to the file.
        if(m_nextChallengePayload != null)
        {
            LoadPlayFromBlob(m_nextChallengePayload);
            m_nextChallengePayload = null;
            return;
        }

        if(!File.Exists(ChallengeDataPath())) return;

        using(Stream stream = File.Open(ChallengeDataPath(), FileMode.Open))
        {
            LoadPlay(stream);
        }
    }
    /// <summary>
    /// Reads the same record as Load but builds the playable level; the creep schedule is cleared
    /// first so the challenge's waves replace any existing ones.
    /// </summary>
    public static void LoadPlay(Stream stream)
    {
        ScheduleCreeps sc = Singleton<ScheduleCreeps>.Instance;
        sc.Clear();

        BinaryReader br = new BinaryReader(stream);
        int version = br.ReadInt32();
        if(version != VERSION)
        {
            Debug.Log("Challenge version out of date");
            return;
        }

        {
            LevelSetup.theLevel.m_timeToInvasion = br.ReadInt32();
            LevelSetup.theLevel.m_timeToSurvive = br.ReadInt32();
            // The level timer is the sum of both phases: 30 to invasion plus 120 to survive gives
            // 150.
            LevelSetup.theLevel.m_LevelTimer = LevelSetup.theLevel.m_timeToInvasion + LevelSetup.theLevel.m_timeToSurvive;
            // UpdateFunds takes a difference, so subtracting current funds lands on the saved
            // amount: saved 500 with 200 held adds 300.
            SingletonPhotonBehavior<HumanPlacement>.Instance.UpdateFunds(br.ReadInt32() - SingletonPhotonBehavior<HumanPlacement>.Instance.Funds);
        }

        int unitCount = br.ReadInt32();
        if(!IsCountInRange(br, unitCount, 1))
        {
            Debug.Log("Challenge data is malformed");
            return;
        }
        GameObject[] unitList = new GameObject[unitCount];
        for(int i = 0; i < unitCount; ++i)
        {
            string unitName = br.ReadString();
            unitList[i] = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(unitName);
        }

        Level_UnitSelection.CreateInstance();
        Level_UnitSelection.Instance.SetUnits( unitList);

        //now its time to handle the stuff the player actually put in the game
        int baseCount = br.ReadInt32();
        if(!IsCountInRange(br, baseCount, 17))
        {
            Debug.Log("Challenge data is malformed");
            return;
        }
        for(int i = 0; i < baseCount; ++i)
        {
            string prefabName = br.ReadString();
            Vector3 pos;
            pos.x = br.ReadSingle();
            pos.y = br.ReadSingle();
            pos.z = br.ReadSingle();
            float rotY = br.ReadSingle();

            GameObject prefab = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(prefabName);
            if(prefab == null)
            {
                Debug.Log("can't find prefab " + prefabName);
                if(prefabName != "EmitterGizmoPrefab")
                    continue;
            }


            bool is_emitter = false;
            // The editor gizmo is swapped for EmitterPrefab, whose EmitCreeps component the
            // schedule is given; PrefabInfo then records EmitterPrefab.
            if(prefabName == "EmitterGizmoPrefab")
            {
                is_emitter = true;
                prefab = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab("EmitterPrefab");
            }

            GameObject go = (GameObject)GameObject.Instantiate(prefab, pos, Quaternion.Euler(0.0f, rotY, 0.0f));
            go.name = "A " + prefab.name;
            //keep track of what the prefab was so that we don't lose that info
            //when we instantiate the saved prefab and need to save it again
            PrefabInfo prefabInfo = go.AddComponent(typeof(PrefabInfo)) as PrefabInfo;
            prefabInfo.m_prefab = prefab;

            if(is_emitter)
            {
                int spawnCount = br.ReadInt32();
                if(!IsCountInRange(br, spawnCount, 9))
                {
                    Debug.Log("Challenge data is malformed");
                    return;
                }
                for(int j = 0; j < spawnCount; ++j)
                {
                    string prefabZombieName = br.ReadString(); 
                    float time = br.ReadSingle(); 
                    int count = br.ReadInt32();

                    //gut the CreateSpawn() code for loading
                    sc.Add(go.GetComponent<EmitCreeps>());
                    sc.m_creepPrefabs[sc.m_creepPrefabs.Count-1] = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(prefabZombieName);
                    sc.m_creepRequests[sc.m_creepRequests.Count-1].m_emitTime = time;
                    sc.m_creepRequests[sc.m_creepRequests.Count-1].m_numEmit = count;
                    //we'll construct the actual spawns from the creepRequests after we're all done
                }
            }
        }
        // Runs once, after every entry has been added.
        Singleton<ScheduleCreeps>.Instance.ReconstructRequests();
    }

    /// <summary>
    /// Accepts a count only if it is non-negative and that many entries of at least
    /// minBytesPerEntry bytes fit in the unread bytes; 100 bytes left at 17 per base allows at most
    /// 5 bases.
    /// </summary>
    private static bool IsCountInRange(BinaryReader br, int count, int minBytesPerEntry)
    {
        long remaining = br.BaseStream.Length - br.BaseStream.Position;
        return count >= 0 && count <= remaining / minBytesPerEntry;
    }

    /// <summary>
    /// Removes the object and, recursively, every descendant from the container.
    /// </summary>
    private void ContainerRemoveHelper(IUIContainer container, GameObject obj)
    {
        container.RemoveChild(obj);
        for(int i = 0; i < obj.transform.childCount; ++i)
        {
            ContainerRemoveHelper(container, obj.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Finds the palette prefab by zombie name, replaces any spawn already at the same time on any
    /// emitter so each second holds one spawn, then builds a timeline button at that time's x with
    /// the spawn parented under it.
    /// </summary>
    public void CreateSpawn(EmitCreepsGizmo emitterGizmo, string zombieName, float time, int count)
    {
        //lots of magic numbers for timeline x = 15 ==> something wrong with UI scaling, related to sprite->text scale factor, text display is small
        GameObject zombie = null;
        foreach(GameObject go in m_prefabSpawns)
        {
            if(go.GetComponent<ChallengeTimelineSpawn>().m_prefabZombie.name == zombieName)
            {
                zombie = go;
                break;
            }

        }
        if(zombie == null)
            return;

        //only allow one spawn per time
        for(int i = 0; i < m_spawns.Count; ++i)
        {
            ChallengeTimelineSpawn existingSpawn = m_spawns[i];
            // Exact float comparison works here because placed times are whole seconds.
            if(existingSpawn.m_time == time)
            {
                DestroySpawn(existingSpawn);
                break;
            }
        }


        Vector3 t0 = m_timelinePanel.transform.InverseTransformPoint(m_timelinePanel.transform.Find("timeMeasure0").position);
        Vector3 t60 = m_timelinePanel.transform.InverseTransformPoint(m_timelinePanel.transform.Find("timeMeasure60").position);
        float x0 = t0.x;
        float xMeasure = (t60.x - t0.x)/60.0f;

        GameObject parentSpawn = (GameObject)GameObject.Instantiate(m_prefabButtonTimelineSpawn, Vector3.zero, Quaternion.identity);
        //parent it to timeline panel
        parentSpawn.transform.parent = m_timelinePanel.transform;
        // x follows the timeline scale, and z steps per second so buttons layer by time: time 10
        // gives z -15.2 and time 100 gives z -17.
        parentSpawn.transform.localPosition = new Vector3(time * xMeasure + x0, 0.0f, -15.0f - time * 0.02f);

        GameObject spawn = (GameObject)GameObject.Instantiate(zombie, Vector3.zero, Quaternion.identity);
        ChallengeTimelineSpawn cts = spawn.GetComponent<ChallengeTimelineSpawn>();
        //parent it to spawn button
        spawn.transform.parent = parentSpawn.transform;
        spawn.transform.localPosition = Vector3.zero;

        // Marks this copy as a timeline spawn; DestroySpawn ignores palette copies, where this
        // flag is false.
        cts.m_inTimeline = true;
        cts.m_time = time;
        cts.m_count = count;
        cts.m_emitterGizmo = emitterGizmo;
        cts.UpdateColor();
        m_spawns.Add(cts);

        ChallengeButtonTimelineSpawn cbts = parentSpawn.GetComponent<ChallengeButtonTimelineSpawn>();
        cbts.UpdateCount("" + count);
    }

    /// <summary>
    /// Drop position is taken from the spawn's parent button, converted to timeline-panel space.
    /// </summary>
    public void HandleDroppedTimelineSpawn(ChallengeTimelineSpawn timelineSpawn)
    {
        Vector3 localTl = m_timelinePanel.transform.InverseTransformPoint(timelineSpawn.transform.parent.position);

        //check if it was dropped outside the timeline.  if so -> destroy it
        if(localTl.y < -60.0f || localTl.y > 60.0f)
        {
            DestroySpawn(timelineSpawn);



            return;
        }
     
        // A spawn moved along the timeline keeps its emitter and count; one dragged from the
        // palette goes to the selected emitter with a count of 1.
        EmitCreepsGizmo emitterGizmo = timelineSpawn.m_inTimeline ? timelineSpawn.m_emitterGizmo : m_selectedEmitterGizmo;

        int count = timelineSpawn.m_inTimeline ? timelineSpawn.m_count : 1;

        //now create 
        if(timelineSpawn.m_inTimeline)
        {
            // The old entry is removed first, so the moved spawn is not left behind at its
            // previous time.
            DestroySpawn(timelineSpawn);
        }

        Vector3 t0 = m_timelinePanel.transform.InverseTransformPoint(m_timelinePanel.transform.Find("timeMeasure0").position);
        Vector3 t60 = m_timelinePanel.transform.InverseTransformPoint(m_timelinePanel.transform.Find("timeMeasure60").position);
        float x0 = t0.x;
        float xMeasure = (t60.x - t0.x)/60.0f;

        string name = timelineSpawn.m_prefabZombie.name;
        // Rounds to the nearest whole second and clamps at zero: with x0 0 and 5 units per second,
        // a drop at x 62 gives 12.4 + 0.5, so 12; a drop at x -8 gives -1.1, cast to -1, clamped
        // to 0.
        float fake_time = (int)((localTl.x - x0)/xMeasure + 0.5f);
        fake_time = fake_time > 0 ? fake_time : 0;
        Instance.CreateSpawn(emitterGizmo, name, fake_time, count);
    }

    /// <summary>
    /// Only timeline spawns are removed: the list entry goes, and the parent button and its
    /// descendants are taken out of the panel's container before being destroyed.
    /// </summary>
    public void DestroySpawn(ChallengeTimelineSpawn spawn)
    {
        if(!spawn.m_inTimeline)
            return;
        m_spawns.Remove(spawn);

        ContainerRemoveHelper(m_timelinePanel.GetComponent<UIListItemContainer>(), spawn.transform.parent.gameObject);
        Destroy(spawn.transform.parent.gameObject);
    }
}
