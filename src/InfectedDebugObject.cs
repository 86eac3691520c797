/*
 * Draws an IMGUI debug panel in a fixed rectangle while m_bShowDebugOptions is set. The panel
 * holds a camera chooser built from the HumanPlacement's cameras, toggles for static InfectedDebug
 * flags, live counts of InfectedBase and HumanVIP objects, and a button that calls
 * LevelSetup.UpdateTime.
 */
using UnityEngine;

public class InfectedDebugObject : MonoBehaviour
{
	string[] cameraNames;
	Rect m_UIRect;

	public bool m_bShowDebugOptions = true;

	void Start()
	{
		m_UIRect = new Rect(10,5, 200, 400);

		HumanPlacement placement = FindObjectOfType(typeof(HumanPlacement)) as HumanPlacement;

		// Names are cached once here, and the selection grid pairs them with
		// placement.ActiveCameraIdx. Their order must therefore match the placement's cameras
		// array.
		cameraNames = new string[ placement.cameras.Length];
		for (int i = 0; i < cameraNames.Length; ++i)
			cameraNames[i] = placement.cameras[i].name;
	}

	void OnGUI()
	{
		if (m_bShowDebugOptions)
		{
			GUILayout.BeginArea(m_UIRect);
			GUILayout.Label("Debug ");
			GUILayout.Space(10);

			GUILayout.Label("Camera mode");			
			HumanPlacement placement = FindObjectOfType(typeof(HumanPlacement)) as HumanPlacement;
			if (placement == null) 
			{
				// EndArea is still needed on this early exit to balance the BeginArea above.
				GUILayout.EndArea();
				return;
			}

			int newCamIdx = GUILayout.SelectionGrid(placement.ActiveCameraIdx, cameraNames, 1);
			if (newCamIdx != placement.ActiveCameraIdx)
			{
				placement.ActivateCamera(newCamIdx);
			}
			

			InfectedDebug.m_bDebugShowFPS = GUILayout.Toggle(InfectedDebug.m_bDebugShowFPS, "Show FPS");
			InfectedDebug.m_bDebugDrawUnitRadius = GUILayout.Toggle(InfectedDebug.m_bDebugDrawUnitRadius, "Draw Unit Radii");
			InfectedDebug.m_bDebugInfiniteMoney = GUILayout.Toggle(InfectedDebug.m_bDebugInfiniteMoney, "I'm Rich, byatch!");
			
			Object[] infected = FindObjectsOfType(typeof(InfectedBase));
			GUILayout.Label("Num Zombies: " + infected.Length);
			
			Object[] vips = FindObjectsOfType(typeof(HumanVIP));
			GUILayout.Label("Num VIPs: " + vips.Length + " (" + LevelSetup.theLevel.m_NumRemainingVIPs + ")");

			if (GUILayout.Button("Times up"))
			{
				LevelSetup.theLevel.UpdateTime(0.5f);
			}
			GUILayout.EndArea();
		}
	}
}
