/*
 * Provides one lazily created input object per level. Instance builds a hidden GameObject carrying
 * GameInput_iOS and records the level name, and OnLevelWasLoaded destroys the object when another
 * level loads. Each frame, Update forwards to m_unclaimedResponder. The default InputResponder
 * handlers do nothing and report input as not handled.
 */
using UnityEngine;

public class GameInputBase  : MonoBehaviour
{
    //------
	public class InputResponder
    {
        public virtual void HandleInput()
        {
        }

        public virtual bool HandleSelectDown(Vector3 pos)
        {
            return false;
        }

        public virtual bool HandleSelectUp(Vector3 pos)
        {
            return false;
        }
    }
    
    // respond to input that is not captured by ui
    public InputResponder m_unclaimedResponder;

    private static GameInputBase ms_inst = null;

    public static GameInputBase Instance
    {
        get 
        { 
            // Unity's bool test also treats a destroyed instance as missing, so a new one is built
            // after the level-change destroy.
            if(!ms_inst)
            {
                GameObject go = new GameObject("__GameInput");
                
                ms_inst = go.AddComponent<GameInput_iOS>();
                
                // HideAndDontSave keeps the object hidden and alive across level loads, which is
                // why OnLevelWasLoaded destroys it itself.
                go.hideFlags = HideFlags.HideAndDontSave;
                ms_inst.hideFlags = HideFlags.HideAndDontSave;
                ms_inst.m_levelCreated = Application.loadedLevelName;
            }
            return ms_inst;
        }
    }

    public static void DestroyInstance()
    {
        if (ms_inst != null)
        {
            Destroy(ms_inst.gameObject);
        }
        // Cleared even when already null, so the next Instance call builds a fresh object.
        ms_inst = null;
    }

    public string m_levelCreated;
    public SkyCam m_gameCam;
    protected HumanPlacement m_placement;

    // Use this for initialization
    public virtual void Start()
    {
        m_gameCam = FindObjectOfType(typeof(SkyCam)) as SkyCam;
        m_placement = SingletonPhotonBehavior<HumanPlacement>.Instance;
    }

    public void SetCamera(SkyCam cam)
    {
        m_gameCam = cam;
    }
    
    public void SetHumPlacement(HumanPlacement hp)
    {
        m_placement = hp;
    }

    // Update is called once per frame
    public virtual void Update()
    {
        // delegate gesture info to whichever responder had it last
        if (m_unclaimedResponder != null)
        {
            m_unclaimedResponder.HandleInput();
        }
    }

    void OnLevelWasLoaded(int level)
    {
        // Don't survive past current level
        if (m_levelCreated != Application.loadedLevelName)
        {
            Destroy(gameObject);
        }
    }
}
