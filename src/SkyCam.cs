using UnityEngine;

/**
 * SkyCam is a class which defines behavior of a camera which focuses
 * on something and projects downward at a fixed incline.
 *
 * This camera type is great for games which focus on events that occur on the ground.
 **/
public class SkyCam : MonoBehaviour
{            
    public float m_ZoomSpeed;       // How sensitive zoom is
    public float m_ZoomLerpRatio;
    public float m_PanLerpRatio = 0.5f;
    public float m_snapClickThresh = 0.15f;
    public float m_fogFadeOutY = 150.0f;
    public float m_fogFadeInY = 150.0f;
    public float m_keyboardPanSpeed;
    public float m_heightPanDivider = 600.0f;

    public CollisionType m_collisionType = CollisionType.Cone;

    public GameObject m_fog;

    // Properties
    [HideInInspector]
    public float m_heightRatio
    {
        get;
        private set;
    }

    [HideInInspector]
    public float m_hudHeightRatio
    {
        get;
        private set;
    }

    // Public types
    public enum CollisionType
    {
        Box, Cone
    };

    private enum SelectMode
    {
        None, Movement
    };

    private SelectMode m_selectMode = SelectMode.None;		
    [HideInInspector]
    public Vector3 m_lastFingerPos = new Vector3();

    private Vector3 m_targetPosition;

    public Vector3 TargetPosition
    {
        get { return m_targetPosition; }
    }

    private bool m_bSnapZooming = false;
    private Vector3 m_frameTranslate;

    private bool m_bRelinquishControl = false;

    // For double tap to fit all humans, hold on tap to return to previous
    private Vector3 m_lastTarget;
    private bool m_bSnapZoomHoldTarget;

    public void RelinquishControl()
    {
        m_bRelinquishControl = true;
    }
    public void RegainControl()
    {
        m_bRelinquishControl = false;
    }

    void Start()
    {
        m_heightRatio = 1.0f;
        m_hudHeightRatio = 1.0f;

        if (LevelSetup.theLevel != null)
        {
            Vector3 pos = LevelSetup.theLevel.LevelTopCenter;
            transform.position = pos;
            m_targetPosition = pos;
        }
		
        m_lastFingerPos = m_targetPosition;
		
        m_selectMode = SelectMode.None;

        GameInputBase.Instance.SetCamera(this);
    }

    /// <summary>
    /// Given a touch, finds out where the touch lies with regards to current
    /// camera orthagonal to ground focus.
    /// </summary>
    /// <returns>
    /// The click point.
    /// </returns>
    /// <param name='inputPos'>
    /// Input position.
    /// </param>
    Vector3 CalcClickPoint(Vector3 inputPos)
    {
        if (camera == null)
            return Vector3.zero;

        Ray ray = camera.ScreenPointToRay(inputPos);
        return (ray.origin + (ray.direction * (-transform.position.y / ray.direction.y)));
    }

	/// <summary>
	/// Zooms to the position.
	/// </summary>
	/// <param name='pos'>
	/// Position.
	/// </param>
	public void ZoomToPosition(Vector3 pos)
	{
		m_targetPosition = pos;
        m_targetPosition.y = LevelSetup.theLevel.m_CamsnapCloseHeight;
		m_bSnapZoomHoldTarget = false;
	}

	public void SetZoom(float level)
	{
        m_targetPosition.y = level;	
	}

	public void SetTargetPos(Vector3 pos)
	{
		m_targetPosition = pos;
		m_bSnapZoomHoldTarget = false;
	}
	
    public void ApplyZoomInput(float zoom)
    {
        LevelSetup setup = LevelSetup.theLevel;
        if (zoom != 0.0f)
        {
            float newZoom = m_targetPosition.y - zoom * m_ZoomSpeed;
            m_targetPosition.y = newZoom;

            m_targetPosition.y = Mathf.Clamp(m_targetPosition.y, setup.m_CamMinHeight, setup.m_CamMaxHeight);
			m_bSnapZoomHoldTarget = false;
		}
    }

    public void ApplyZoomCenterXZ(float x, float z)
    {
        m_targetPosition.x = x;
        m_targetPosition.z = z;
		m_bSnapZoomHoldTarget = false;
    }

    public void ApplyPanInput(Vector3 diff)
    {
        switch (m_selectMode)
        {
            case SelectMode.Movement:
                if (diff.x != 0 || diff.y != 0)
                {
                    m_bSnapZoomHoldTarget = false;

                    // Based on height, the pan should be proportionally larger
                    m_frameTranslate.x = -diff.x * transform.position.y / m_heightPanDivider;
                    m_frameTranslate.z = -diff.y * transform.position.y / m_heightPanDivider;
                }
                break;
            case SelectMode.None:
				m_selectMode = SelectMode.Movement;
                break;
        }
    }

    public void DoSnapZoom()
    {
        if (camera == null)
            return;

        if(!m_bSnapZoomHoldTarget)
        {
            Vector3 target = transform.position;
            target.y = 0.0f;
            SnapZoom(target);
        }
        else
        {
            SnapZoom(m_lastTarget);
        }
    }

    void SnapZoom(Vector3 clickPoint)
    {
        LevelSetup setup = LevelSetup.theLevel;

	    // If we're closish to the bottom, then snap to very top.
		if(m_targetPosition.y < (setup.m_CamsnapFarHeight-setup.m_CamsnapCloseHeight)/4.0f+setup.m_CamsnapCloseHeight)
		{
			m_lastTarget = m_targetPosition;
			m_bSnapZoomHoldTarget = true;
	        m_targetPosition.y = setup.m_CamsnapFarHeight;
		}
		else
		{
	        m_targetPosition = clickPoint;
	        m_targetPosition.y = setup.m_CamsnapCloseHeight;
		}

        m_bSnapZooming = true;
    }

    public bool CheckQuickZoomTime(float buttonHeldTime, bool bIgnoreMovement)
    {
        if (!bIgnoreMovement && m_selectMode != SelectMode.Movement)
            return false;

        m_selectMode = SelectMode.None;

        if (buttonHeldTime <= m_snapClickThresh)
        {
            SnapZoom(CalcClickPoint(Input.mousePosition));
            return true;
        }
        return false;
    }

    public void ApplyKeyboardPanInput()
    {
        float zoomLevelPerc = m_targetPosition.y / LevelSetup.theLevel.m_CamMaxHeight;

        m_frameTranslate.z += Input.GetAxis("Vertical") * m_keyboardPanSpeed * Time.deltaTime * zoomLevelPerc;
        m_frameTranslate.x += Input.GetAxis("Horizontal") * m_keyboardPanSpeed * Time.deltaTime * zoomLevelPerc;

        m_bSnapZoomHoldTarget = false;
    }

    // This function is called manually by game input
    public void ManualUpdate()
    {
        ManualUpdate(Time.deltaTime);
    }

    public void ManualUpdate(float dt)
    {
        if (m_bRelinquishControl)
        {
            return;
        }

        LevelSetup setup = LevelSetup.theLevel;

        // Update with any translations we have, not while the camera auto zooms
        if (!m_bSnapZooming && m_frameTranslate != Vector3.zero)
        {
            m_targetPosition += m_frameTranslate;
        }

        // Simple interpolation directly at the target
        Vector3 targetPos;
        if (m_targetPosition.y > transform.position.y)
        {
            targetPos = Vector3.Lerp(transform.position, m_targetPosition, m_ZoomLerpRatio * dt);
        }
        else
        {
            float panSpeed = m_PanLerpRatio * dt;
            targetPos.x = Mathf.Lerp(transform.position.x, m_targetPosition.x, panSpeed);
            targetPos.y = Mathf.Lerp(transform.position.y, m_targetPosition.y, m_ZoomLerpRatio * dt);
            targetPos.z = Mathf.Lerp(transform.position.z, m_targetPosition.z, panSpeed);
        }

        float movementRange = 1.0f;
        // Clamping the position to our range
        transform.position = new Vector3(
                                Mathf.Clamp(targetPos.x, setup.m_camMin.x * movementRange, setup.m_camMax.x * movementRange),
                                targetPos.y,
                                Mathf.Clamp(targetPos.z, setup.m_camMin.z * movementRange, setup.m_camMax.z * movementRange)
                                );

        // Set a ratio value for all other configurations
        m_heightRatio = 1.0f - (transform.position.y - setup.m_CamMinHeight) / (setup.m_CamMaxHeight - setup.m_CamMinHeight);
        m_hudHeightRatio = Mathf.Max(m_heightRatio - 0.75f, 0) / 0.25f;// 0 - 75% of the camera angle, 1 - 25%

        float height = transform.position.y;

        if (height > m_fogFadeOutY && m_fog != null)
        {
            float normalized = Mathf.Clamp((height - m_fogFadeOutY) / (m_fogFadeInY - m_fogFadeOutY), 0.03f, 1.0f);
            
            m_fog.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, normalized);
        }

        m_bSnapZooming = false;
        m_frameTranslate = Vector3.zero;
    }
}
