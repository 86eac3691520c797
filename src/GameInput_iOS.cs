using UnityEngine;

public class GameInput_iOS : GameInputBase
{
	public float ZOOM_DIVFACTOR = 175;

	Vector3 m_lastMovePosition;
	float m_lastDist;
	bool m_bMovingCamera;
	
	enum DoubleTapPhase
	{
		NotStarted,
		FirstTouchDown,
		FirstTouchUp,
		SecondTouchDown,
		NotDoubleTap,
	}
	
	DoubleTapPhase m_doubleTapPhase;
	float m_doubleTapMaxTimeDownFirstTap	= 0.1f;	//How long are they allowed to hold the first tap down for a double tap?
	float m_doubleTapMaxTimeUpBetwenTaps	= 0.2f;	//How long are the allowed to leave the first tap up before the second double tap?
	float m_doubleTapFirstTouchDownStart	= 0.0f;
	float m_doubleTapFirstTouchUpStart		= 0.0f;
	
	private float m_tapConsumedThreshold	= 0.2f;	//If camera moves beyond this, consume tap (prevent placement of object)
	
	public override void Start()
	{
		base.Start();
		if( m_placement )
			m_placement.m_rotationMethod = HumanPlacement.RotationMethod.MouseCircular;
	}
	
	void StartCameraMove( Vector3 position )
	{
		m_lastMovePosition = position;
		m_bMovingCamera = true;
	}
	
	void UpdateCameraMove( Vector3 position )
	{
		if( m_gameCam == null )
			return;
		
		Vector3 delta = position - m_lastMovePosition;
		m_gameCam.ApplyPanInput( delta );
		m_lastMovePosition = position;
	}
	
	void StopCameraMove()
	{
		m_bMovingCamera = false;
	}
	
	//Hack to let them test fake multitouch in the editor via keyboard/mouse
	private Vector3 m_fakeMultiTouchMouseStartPosition;
	public override void Update()
	{		
		base.Update();
		
		if( m_doubleTapPhase == DoubleTapPhase.NotDoubleTap )
			m_doubleTapPhase = DoubleTapPhase.NotStarted;
	
		int touchCount	= Input.touchCount;
		Touch[] touches = Input.touches;
		bool usedInput	= false;
		
		TouchPhase phase1 = TouchPhase.Stationary;
		Vector2 pos1 = new Vector2();
		
		TouchPhase phase2 = TouchPhase.Stationary;
		Vector2 pos2 = new Vector2();
		
		//Hacktastic fake multi-touch for the editor
		if (Application.isEditor)
		{
			if (Input.GetButton("Create1"))
				touchCount = 2;
			else
				touchCount = 1;
			
			if (Input.GetButtonDown("Create2"))
				m_fakeMultiTouchMouseStartPosition = Input.mousePosition;
			
			if (Input.GetButtonDown("Select"))
			{
				phase1 = TouchPhase.Began;
				phase2 = TouchPhase.Began;
			}
			else if (Input.GetButtonUp("Select"))
			{
				phase1 = TouchPhase.Ended;
				phase2 = TouchPhase.Ended;
			}
			else if (Input.GetButton("Select"))
			{
				phase1 = TouchPhase.Moved;
				phase2 = TouchPhase.Moved;
			}
			else
				touchCount = 0;
			
			if (touchCount == 2)
			{
				pos1 = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
				pos2 = new Vector2 (m_fakeMultiTouchMouseStartPosition.x, m_fakeMultiTouchMouseStartPosition.y);
			}
			else
				pos1 = Input.mousePosition;
		}
		else if (touchCount > 0)
		{
			phase1 = touches [0].phase;
			pos1 = touches [0].position;
			
			if (touchCount == 2)
			{
				phase2 = touches [1].phase;
				pos2 = touches [1].position;
			}
		}
		
		if (touchCount == 1) //single touch
		{
			//record mouse down on UI, so we don't place an invader where it hit UI
			if( phase1 == TouchPhase.Began && GameInputUIBlocker.CheckUIBlockers( pos1 ) )
			{
				usedInput = true;
			}
			
			if( !usedInput && m_placement )
			{
				if( m_placement.Mode == HumanPlacement.PlacementMode.Locked )
					{} //ignore
				else if( m_placement.IsApplyingMPAttack )
				{
					HUDManager.Hud.UpdateMPDrag( pos1 );
				}
				else if( m_placement.IsDeleting )
				{
					HumanBase unit = m_placement.PickUnit( pos1 );
					if( unit )
						Destroy( unit.gameObject );
					m_placement.ClearDeleting();
				}
				else if( phase1 == TouchPhase.Began )
				{
					m_placement.HandleClickStart( pos1 );
				}
				else if( phase1 == TouchPhase.Ended )
				{
					m_placement.HandleClickEnd( pos1 );
				}
			}
		}
		else if (touchCount > 1) //multi-touch
		{
		}
		else //no touch
		{
			if( m_placement != null && m_placement.IsApplyingMPAttack )
			{
				HUDManager.Hud.MPAttackReleased();
			}
		}

		//UI taps consume all input
		if( !usedInput )
		{
			if( m_placement == null || m_placement.Mode == HumanPlacement.PlacementMode.None || m_placement.Mode == HumanPlacement.PlacementMode.Selected)
			{
				switch( touchCount )
				{
					#region Multitouch (pinch zoom, pan)
					case 2:
					{
						usedInput = true; //disable single touch handling
						if( m_gameCam != null && m_gameCam.camera != null )
						{
							//zoom (pinch shrink/expand)
							Vector2 distV2 = pos1 - pos2;
							float dist = distV2.magnitude/ZOOM_DIVFACTOR;
							
							//pan (both fingers drag)
							Vector2 avgPos = Vector2.Lerp( pos1, pos2, 0.5f);
							
							if( phase1 == TouchPhase.Began || phase2 == TouchPhase.Began )
							{
								//camera focal point
								Vector3 zoomCenterWorld = m_gameCam.camera.ScreenToWorldPoint( avgPos );
								m_gameCam.ApplyZoomCenterXZ( zoomCenterWorld.x, zoomCenterWorld.z );
								
								Vector3 zoomCenterScreen = new Vector3( avgPos.x, avgPos.y, 0 );
								StartCameraMove( zoomCenterScreen );
							}
							else 
							{
								if( phase1 == TouchPhase.Moved && phase2 == TouchPhase.Moved )
								{
									Vector3 zoomCenterScreen = new Vector3( avgPos.x, avgPos.y, 0 );
									UpdateCameraMove( zoomCenterScreen );
								}
								//update zoom collision type to box
								m_gameCam.m_collisionType = SkyCam.CollisionType.Box;
								m_gameCam.ApplyZoomInput( dist - m_lastDist );
							}		
							
							m_lastDist = dist;
						}
						break;
					}
					#endregion
					
					#region Single Touch (placement, camera pan)
					case 1:
					{	
						//--> Reset if ugly input.
						if( phase1 == TouchPhase.Canceled )
						{
							m_doubleTapPhase = DoubleTapPhase.NotStarted;
						}
						//--> Record if hit.
						if( phase1 == TouchPhase.Began )
						{
							m_doubleTapFirstTouchDownStart = Time.time;
						}
						//--> If we've not started, and the input goes down, then go into 'down' mode.
						if( m_doubleTapPhase == DoubleTapPhase.NotStarted && phase1 == TouchPhase.Began )
						{
							m_doubleTapPhase = DoubleTapPhase.FirstTouchDown;
						}
						//--> Otherwise, we're in the middle of things.
						else if( m_doubleTapPhase == DoubleTapPhase.FirstTouchDown )
						{
							//--> Check for taking too long.
							if( Time.time - m_doubleTapFirstTouchDownStart >= m_doubleTapMaxTimeDownFirstTap )
							{
								//--> Player was too slow, jump back into not double tap.
								m_doubleTapPhase = DoubleTapPhase.NotDoubleTap;	
								
								//--> Manage camera mode.
								StartCameraMove( Input.mousePosition );
								usedInput = true;
							}
							else if ( phase1 == TouchPhase.Ended )
							{
								//--> double tap checks out so far... we're waiting for phase 2.
								m_doubleTapPhase = DoubleTapPhase.FirstTouchUp;
								m_doubleTapFirstTouchUpStart = Time.time;
							}
						}
						else if( m_doubleTapPhase == DoubleTapPhase.FirstTouchUp )
						{
							//--> Check for taking too long.
							if( Time.time - m_doubleTapFirstTouchUpStart >= m_doubleTapMaxTimeUpBetwenTaps )
							{
								//--> Player was too slow, treat a new touch as a fresh first touch, otherwise not double tap.
								m_doubleTapPhase = ( phase1 == TouchPhase.Began ) ? DoubleTapPhase.FirstTouchDown : DoubleTapPhase.NotDoubleTap;	
							}
							else if( phase1 == TouchPhase.Began )
							{
								m_doubleTapPhase = DoubleTapPhase.SecondTouchDown;

								if( m_gameCam != null )
								{
									m_gameCam.m_collisionType = SkyCam.CollisionType.Cone;
									
									//allow quickzoom zooming/panning
									m_gameCam.CheckQuickZoomTime( 0.0f, true );
									StartCameraMove( Input.mousePosition );
								}
								
								usedInput = true;
							}
						}

						//--> If nothing has happened (ie. if we are not double tapping) check for move/release.
						if( m_doubleTapPhase == DoubleTapPhase.NotDoubleTap || m_doubleTapPhase == DoubleTapPhase.NotStarted )
						{
							if( phase1 == TouchPhase.Moved && m_bMovingCamera )
							{
								UpdateCameraMove( Input.mousePosition );
								usedInput = true;
							}
							else if( phase1 == TouchPhase.Ended && m_bMovingCamera )
							{
								StopCameraMove();
								if (Time.time - m_doubleTapFirstTouchDownStart >= m_tapConsumedThreshold )
								{	
									usedInput = true;
								}
							}
						}
						
						if( m_doubleTapPhase == DoubleTapPhase.SecondTouchDown )
						{
							m_doubleTapPhase = DoubleTapPhase.NotStarted;
						}
						
						break;
					}
					#endregion
				
					default:
						break;
				}
				
				if( touchCount != 2 )
					m_lastDist = 0.0f;
			}
		}
		
		if( !usedInput )
		{
			//not processed by placement custom onscreen buttons
			if( m_unclaimedResponder != null&& !usedInput )
			{
				if( phase1 == TouchPhase.Ended )
				{
					usedInput = m_unclaimedResponder.HandleSelectUp( pos1 );
				}
				else if( phase1 == TouchPhase.Began )
				{
					usedInput = m_unclaimedResponder.HandleSelectDown( pos1 );
				}
			}
		
			//not processed by mission manager
			base.Update();
		}

		//run camera's post-input update
		if( m_gameCam != null )
			m_gameCam.ManualUpdate();

		//run placement's post-input update
		if( m_placement != null )
			m_placement.ManualUpdate();
	}
}
