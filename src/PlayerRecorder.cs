using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

public class PlayerRecorder : MonoBehaviour
{
	protected struct UnitRecord
	{
		public int unitType;
		public int unitInstID;
		public float placeTime;
		public Vector3 position;
		public Quaternion rotation;

		/// <summary>
		/// The byte length of a record once serialized to binary
		/// </summary>
		public static int ByteSize()
		{
			return (3 * 4) + (3 * 4) + (4 * 4);
		}

		/// <summary>
		/// serialize into a byte array
		/// </summary>
		public byte[] ToBytes()
		{
			byte[] buff = new byte[ByteSize()];

			int cptr = 0;

			// store unit type
			BitConverter.GetBytes(unitType).CopyTo(buff, cptr);
			cptr += 4;

			// store unit instance id
			BitConverter.GetBytes(unitInstID).CopyTo(buff, cptr);
			cptr += 4;

			// store place time
			BitConverter.GetBytes(placeTime).CopyTo(buff, cptr);
			cptr += 4;

			// store position
			BitConverter.GetBytes(position.x).CopyTo(buff, cptr);
			cptr += 4;
			BitConverter.GetBytes(position.y).CopyTo(buff, cptr);
			cptr += 4;
			BitConverter.GetBytes(position.z).CopyTo(buff, cptr);
			cptr += 4;

			// store rotation
			BitConverter.GetBytes(rotation.x).CopyTo(buff, cptr);
			cptr += 4;
			BitConverter.GetBytes(rotation.y).CopyTo(buff, cptr);
			cptr += 4;
			BitConverter.GetBytes(rotation.z).CopyTo(buff, cptr);
			cptr += 4;
			BitConverter.GetBytes(rotation.w).CopyTo(buff, cptr);
			cptr += 4;

			return buff;
		}

		/// <summary>
		/// Load into the unit record from an array of raw bytes
		/// starting at the given offset.
		/// </summary>
		public void FromBytes(byte[] buff, int offset)
		{
			// load unit type
			this.unitType = BitConverter.ToInt32(buff, offset);
			offset += 4;

			// load unit instance id
			this.unitInstID = BitConverter.ToInt32(buff, offset);
			offset += 4;

			// load place time
			this.placeTime = BitConverter.ToSingle(buff, offset);
			offset += 4;

			// load position
			this.position.x = BitConverter.ToSingle(buff, offset);
			offset += 4;

			this.position.y = BitConverter.ToSingle(buff, offset);
			offset += 4;

			this.position.z = BitConverter.ToSingle(buff, offset);
			offset += 4;

			// load rotation
			this.rotation.x = BitConverter.ToSingle(buff, offset);
			offset += 4;
			this.rotation.y = BitConverter.ToSingle(buff, offset);
			offset += 4;
			this.rotation.z = BitConverter.ToSingle(buff, offset);
			offset += 4;
			this.rotation.w = BitConverter.ToSingle(buff, offset);
		}
	}
	
	private static Queue<UnitRecord> m_records = new Queue<UnitRecord>();

	bool m_bPlayback;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (m_bPlayback)
		{
			float ct = LevelSetup.theLevel.m_AbsoluteLevelTimer;
			while (m_records.Count > 0 && m_records.Peek().placeTime >= ct)
			{
				UnitRecord rec = m_records.Dequeue();

				if (rec.unitType < 0)
				{
					if (m_createdUnits.ContainsKey(rec.unitInstID))
					{
						GameObject.Destroy(m_createdUnits[rec.unitInstID].gameObject);
						m_createdUnits.Remove(rec.unitInstID);
					}
					else
					{
						Debug.LogError("ERR: sell record sells nonexistent unit");
					}
				}
				else // place
				{
					CreateUnit(rec);
				}
			}
		}
	}

	void CreateUnit(UnitRecord rec)
	{
		HumanPlacement hp = SingletonPhotonBehavior<HumanPlacement>.Instance;

		foreach (GameObject go in hp.GetHumanTypes())
		{
			HumanBase humanType = go.GetComponent<HumanBase>();
			if (humanType.m_iconID == rec.unitType)
			{
				GameObject newu = GameObject.Instantiate(go, rec.position, rec.rotation) as GameObject;
				HumanBase newh = newu.GetComponent<HumanBase>();
				newh.CommitPlacement(true);
				newh.OverrideInstanceID(rec.unitInstID);

				if (m_createdUnits.ContainsKey(rec.unitInstID))
				{
					Debug.LogError("Replay: duplicate unit Instance ID found: " + rec.unitInstID + " type:" + rec.unitType);
				}
				else
				{
					m_createdUnits.Add(rec.unitInstID, newh);
				}

				return; // done
			}
		}

		// if we didn't find anything here, assume it's a VIP
		HumanVIP vip = LevelSetup.theLevel.GetVIP(m_VIPCount);
		if (vip != null)
		{
			vip.transform.position = rec.position;
			vip.transform.rotation = rec.rotation;
		}

		m_VIPCount++;
	}

	int m_VIPCount;

	Dictionary<int, HumanBase> m_createdUnits = new Dictionary<int, HumanBase>();

	/// <summary>
	/// Start playback of a loaded record file
	/// </summary>
	public void BeginPlayback()
	{
		m_bPlayback = true;

		// start where we left off
		float ct = LevelSetup.theLevel.m_AbsoluteLevelTimer;
		m_createdUnits.Clear();

		m_VIPCount = 0;

		while (m_records.Count > 0 && m_records.Peek().placeTime >= ct)
		{
			CreateUnit(m_records.Dequeue());
		}
	}

	public void LoadPlayback(string fn)
	{
		string filePath = Application.persistentDataPath + "/" + fn;
		FileStream fs = new FileStream(filePath, FileMode.Open);

		int recordCount = 0;

		// read the entire file into a buffer
		byte[] countBuffer = new byte[4];
		// first, read back the count
		fs.Read(countBuffer, 0, 4);
		recordCount = System.BitConverter.ToInt32(countBuffer, 0);

		// then read the entire remaining file into a buffer
		int buffByteLength = recordCount * UnitRecord.ByteSize();
		byte[] allData = new byte[buffByteLength];
		fs.Read(allData, 0, buffByteLength);
		// done
		fs.Close();

		Debug.Log("Read " + recordCount + " records");

		// build our queue
		m_records.Clear();
		m_VIPCount = 0;
		for (int i = 0; i < recordCount; i++)
		{
			UnitRecord rec = new UnitRecord();
			rec.FromBytes(allData, i * UnitRecord.ByteSize());
			m_records.Enqueue(rec);
		}

		Debug.Log("Queue filled with: " + m_records.Count + " actions");
	}

	public void SavePlayback(string fn)
	{
		// rip the queue into an array, then come up with a bytearray which is
		// the proper length to hold it all, the iterate and copy all the bytes in.
		// write that out to disk and we're done, though we also need to store the count
		int i_eventCount = m_records.Count;
		int byteLength = UnitRecord.ByteSize() * i_eventCount;
		byte[] buffer = new byte[byteLength];

		int startByte = 0;

		UnitRecord[] recs = m_records.ToArray();

		for (int i = 0; i < i_eventCount; i++)
		{
			byte[] source = recs[i].ToBytes();
			// copy the temp buffer over
			source.CopyTo(buffer, startByte);
			startByte += source.Length;
		}

		// write out buffer
		string filePath = Application.persistentDataPath + "/" + fn;
		
		FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Write);

		Debug.Log("Replay saved to: " + filePath);
		// first write total record count
		fs.Write(System.BitConverter.GetBytes(i_eventCount), 0, 4);
		// then write all records in.
		fs.Write(buffer, 0, byteLength);

		fs.Flush();
		fs.Close();
	}

	/// <summary>
	/// Reporting in about a newly placed unit
	/// </summary>
	public void ReportUnitPlaced(HumanBase unit)
	{
		if (m_bPlayback)
			return;

		if (unit is Power_PlacementProxy || unit is HumanVIP)
			return;

		if (unit.InstanceID <= 0)
		{
			Debug.LogError("Unit reported placed w/ instance ID 0???");
		}

		UnitRecord rec = new UnitRecord();
		rec.unitType = unit.m_iconID;
		rec.unitInstID = unit.InstanceID;
		rec.placeTime = LevelSetup.theLevel.m_AbsoluteLevelTimer;
		Transform utrans = unit.transform;
		rec.position = utrans.position;
		rec.rotation = utrans.rotation;
		m_records.Enqueue(rec);
	}

	public void ReportUnitSold(HumanBase unit)
	{
		if (m_bPlayback)
			return;

		UnitRecord rec = new UnitRecord();
		rec.unitInstID = unit.InstanceID;
		rec.unitType = -1;
		rec.placeTime = LevelSetup.theLevel.m_AbsoluteLevelTimer;

		m_records.Enqueue(rec);
	}

	public void GameStart()
	{
		if (!m_bPlayback)
		{
			HumanBase[] gos = FindObjectsOfType(typeof(HumanBase)) as HumanBase[];
			foreach (HumanBase go in gos)
			{
				UnitRecord rec = new UnitRecord();
				rec.unitType = go.m_iconID;
				rec.unitInstID = go.InstanceID;
				rec.placeTime = LevelSetup.theLevel.m_timeToSurvive;
				
				Transform trans = go.transform;
				rec.position = trans.position;
				rec.rotation = trans.rotation;
				m_records.Enqueue(rec);
			}
		}
	}
}
