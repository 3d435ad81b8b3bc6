/*
 * A GKBase whose mesh comes from serialized vertex, UV, color and triangle arrays. UpdateMesh
 * copies only the parts marked in updateflags and scales vertices by _scale. PointOpaque tests a
 * normalized point against run-length opacity rows, treating points outside 0..1 as transparent.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GKObject : GKBase
{
	public string			objectGuid;
	
	public Vector3[]		vertices;
	public Vector2[]		uvs;
	public int[]			triangles;
	
	public int				opaque_data_w;
	public int				opaque_data_h;
	public byte[]			opaque_data;
	
	public Color			color = Color.white;
	
	public override bool PointOpaque (float c, float r)
	{
		if (opaque_data == null || opaque_data.Length == 0)
		{
			return true;
		}
		
		if (c < 0 || r < 0 || c >= 1 || r >= 1)
		{
			return false;
		}
		
		// Each row of opaque_data is 8 bytes of alternating run lengths, transparent then opaque,
		// measured in columns of opaque_data_w. For row bytes 10,20,0..., column 15 passes the
		// first run of 10 and falls in the opaque run, so it is opaque; column 5 is not.
		int start = (int)(r * opaque_data_h) * 8;
		int end = start + 8;
		int x = (int)(c * opaque_data_w);
		
		int px = 0;
		while (start < end-1)
		{
			px += opaque_data[start++];
			if (x < px)
			{
				return false;
			}
			
			px += opaque_data[start++];
			if (x < px)
			{
				return true;
			}
		}
		
		return false;
	}
	
	void OnEnable()
	{
		if(vertices == null || vertices.Length == 0)
		{
			mesh = null;
		}
	}
	
	public override void UpdateMesh()
	{
		if (vertices == null || vertices.Length == 0)
		{
			return;
		}
		
		if(mesh == null)
		{
			mesh = new Mesh();
			MeshFilter meshfilter = gameObject.GetComponent<MeshFilter>();
			if(meshfilter == null)
			{
				meshfilter = gameObject.AddComponent<MeshFilter>();
			}
			meshfilter.sharedMesh = mesh;
		}

		if ((updateflags & UpdateFlags.Vertex) != 0)
		{
			// An index change clears the mesh and forces UV and color rewrites, since Clear
			// discards them.
			if ((updateflags & UpdateFlags.Index) != 0)
			{
				updateflags |= UpdateFlags.UV | UpdateFlags.Color;
				mesh.Clear();
			}

			Vector3[] temp = new Vector3[vertices.Length];
			
			for (int i = 0; i < temp.Length; i++)
			{
				temp[i] = new Vector3(vertices[i].x * _scale.x, vertices[i].y * _scale.y, 0);
			}
			
			mesh.vertices = temp;
		}
		
		if ((updateflags & UpdateFlags.UV) != 0)
		{
			mesh.uv = uvs;
		}
		
		if ((updateflags & UpdateFlags.Color) != 0)
		{
			mesh.colors = colors;
		}
		
		if ((updateflags & UpdateFlags.Index) != 0)
		{
			// triangles holds the submesh count, then for each submesh its index count followed by
			// that many indices; one quad, for example, is 1, 6, then six indices.
			mesh.subMeshCount = triangles[0];
			
			int num = 1;
			for(int i = 0 ; i < triangles[0] ; ++i)
			{
				int[] subtriangles = new int[triangles[num++]];
				for(int j = 0 ; j < subtriangles.Length ; ++j)
				{
					subtriangles[j] = triangles[num++];
				}
				mesh.SetTriangles(subtriangles, i);
			}
		}
		
		if ((updateflags & UpdateFlags.UV) != 0)
		{
			if(_renderer == null)
			{
				_renderer = gameObject.GetComponent<MeshRenderer>();
				if(_renderer == null)
				{
					_renderer = gameObject.AddComponent<MeshRenderer>();
				}
			}
			_renderer.sharedMaterials = materials;
		}
		
		if ((updateflags & UpdateFlags.UV) != 0 || (updateflags & UpdateFlags.Vertex) != 0)
		{
			mesh.RecalculateBounds();
		}
	}
}
