/*
 * Routes mouse and keyboard input each frame. A Select press over blocking UI is claimed first.
 * The placement controller then gets clicks, unit-creation keys and cancel, and the camera gets
 * zoom, drag-pan and keyboard pan. Any Select that is still unclaimed goes to the unclaimed
 * responder. The local usedInput flag carries each claim down this chain, and both ManualUpdate
 * calls run last so they see this frame's input.
 */
using UnityEngine;

public class GameInput_Puter : GameInputBase
{
	Vector3 m_lastMovePosition;
	float m_buttonHeldTime;

	public override void Update()
	{
		bool usedInput = false;
		
		base.Update();

		if( Input.GetButtonDown("Select") && GameInputUIBlocker.CheckUIBlockers(Input.mousePosition) )
		{
			usedInput = true;
		}
			
		if( m_placement != null )
		{
			if( m_placement.IsApplyingMPAttack )
			{
				HUDManager.Hud.UpdateMPDrag( Input.mousePosition );
				
				// This runs once Select is neither held nor released in this frame, so the release
				// fires one frame after the button-up frame.
				if( !Input.GetButton("Select") && !Input.GetButtonUp("Select") )
				{
					HUDManager.Hud.MPAttackReleased();
				}
			}
			else if( !usedInput && Input.GetButtonDown("Select") )
			{
				m_placement.HandleClickStart( Input.mousePosition );
				usedInput = true;
			}
			else if( !usedInput && Input.GetButtonUp("Select") )
			{
				m_placement.HandleClickEnd( Input.mousePosition );
				usedInput = true;
			}
			
			
			// Create1 to Create10 map to unit indices 0 to 9. Because of the break, only the
			// lowest-numbered key pressed this frame creates a unit.
			for( int i=1; i <= 10; i++ )
			{
				if( Input.GetButtonDown("Create"+i ) )
				{
					m_placement.CreateNewUnit( i-1 );
					break;
				}
			}
			
			if( Input.GetButtonDown( "Cancel" ) )
			{
				m_placement.CancelActionInput();
			}
		}
		
		if( m_gameCam != null )
		{
			float zoomVal = Input.GetAxis("Zoom");
			m_gameCam.ApplyZoomInput( zoomVal );
			
			if( Input.GetButtonDown("CamPan") )
			{
				m_lastMovePosition = Input.mousePosition;
				m_buttonHeldTime = 0.0f;
				m_gameCam.ApplyPanInput( Vector3.zero );
			}
			else if( Input.GetButton("CamPan") )
			{
				m_buttonHeldTime += Time.deltaTime;

				// The pan is the mouse movement since the last frame. For example, moving from
				// (100,200) to (110,195) pans by (10,-5).
				Vector3 delta = Input.mousePosition - m_lastMovePosition;
				m_gameCam.ApplyPanInput( delta );				
				m_lastMovePosition = Input.mousePosition;
			}
			else if( Input.GetButtonUp("CamPan") )
			{
				m_gameCam.CheckQuickZoomTime( m_buttonHeldTime, false );
			}
			
			m_gameCam.ApplyKeyboardPanInput( );
		}
		
		if( !usedInput )
		{
			//not processed by placement custom onscreen buttons
			if( m_unclaimedResponder != null && !usedInput )
			{
				if( Input.GetButtonUp("Select") )
				{
					usedInput = m_unclaimedResponder.HandleSelectUp( Input.mousePosition );
				}
				else if( Input.GetButtonDown("Select") )
				{
					usedInput = m_unclaimedResponder.HandleSelectDown( Input.mousePosition );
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
