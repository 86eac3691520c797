/*
 * Scrolls the texture offset of every material on the renderer by the set rates, scaled by frame
 * time. Each component is wrapped back toward 0 to 1 by adding or subtracting one.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour
{
    public float m_xScrollRate;
    public float m_yScrollRate;
    public Material m_mat;
    public string m_texChannel = "_MainTex";

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
	    foreach( Material mat in renderer.materials )
	    {
		    Vector2 off = mat.GetTextureOffset(m_texChannel);
		    off.x += m_xScrollRate * Time.deltaTime;
		    off.y += m_yScrollRate * Time.deltaTime;

		    // A single wrap of one keeps the value in range only while one frame's change stays
		    // below one unit.
		    if( off.x > 1.0f )
		    {
			    off.x--;
		    } else if( off.x < 0.0f )
		    {
			    off.x++;
		    }
		    if( off.y > 1.0f )
		    {
			    off.y--;
		    } else if( off.y < 0.0f )
		    {
			    off.y++;
		    }

		    mat.SetTextureOffset(m_texChannel, off);
	    }
    }
}
