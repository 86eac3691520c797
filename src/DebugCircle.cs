/*
 * Draws a wire circle of radius r through immediate-mode GL lines, using one shared vertex-colour
 * alpha-blended material that is built on the first call. The circle lies in the x/z plane of the
 * given transform's local space, 0.25 units above its origin.
 */
using UnityEngine;

public class DebugCircle
{
	static Material lineMaterial;

	static void CreateLineMaterial() 
    {
		// The material is built only once. HideAndDontSave keeps it and its shader out of the
		// scene hierarchy and stops them being unloaded with a scene.
		if( !lineMaterial ) 
        {
			lineMaterial = new Material(   "Shader \"Lines/Colored Blended\" {" +
										 "SubShader { Pass { " +
										 "   BindChannels { Bind \"Color\",color } " +
										 "   Blend SrcAlpha OneMinusSrcAlpha " +
										 "   ZWrite Off Cull Off Fog { Mode Off } " +
										 "} } }" );
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	
	


	public static void DrawCircle(Transform xf, Color rgba, float r)
	{
		CreateLineMaterial();

		const int NUM_SEGMENTS = 32; // adjust if it draws too low poly
		Vector3[] verts = new Vector3[NUM_SEGMENTS];
		Vector3[] normals = new Vector3[NUM_SEGMENTS];

		// The step is divided by 31, not 32, so the 32 vertices run from 0 to a full 360 degrees.
		// The last vertex lands on the first and the 31 segments close the ring.
		float step = 360.0f / (NUM_SEGMENTS - 1) * Mathf.Deg2Rad;

		float a = 0.0f;
		for (int i = 0; i < NUM_SEGMENTS; ++i)
		{
			verts[i] = new Vector3(Mathf.Cos(a) * r, 0.25f, Mathf.Sin(a) * r);
			normals[i] = verts[i]; // for a circle local unit-vector == tangential vector.
			a += step;
		}

		int last_idx = verts.Length - 1;

		GL.PushMatrix();
		// Because the vertices are multiplied by localToWorldMatrix, the circle follows the
		// transform's position, rotation and scale.
		GL.MultMatrix(xf.localToWorldMatrix);
		lineMaterial.SetPass(0);
	    GL.Begin(GL.LINES);

	    GL.Color( rgba );
 
		// inner ring
	    for (int i = 0; i < last_idx; i++)
	    {
			GL.Vertex(verts[i]);
			GL.Vertex(verts[i+1]);
		}

       GL.End();

       GL.PopMatrix();
    }
}
