/*
 * Builds GKObject meshes at runtime from a texture: a single quad, or a grid of cells whose
 * columns and rows can be widened by scale factors, positioned around a chosen anchor. Vertices,
 * UVs, white colors and a single-submesh triangle stream are filled in here. ForceUpdateMesh then
 * turns them into a mesh at once.
 */
using UnityEngine;

public class GameKit : MonoBehaviour
//GameKit: all helper functions related to dynamic object creation
{
	//create a GKObject as content, child of parent
	public static GKObject CreateObject(Transform parent, string name, Texture2D image, Anchor anchor)
	{
		return CreateDicedObject(parent, name, image, anchor, 1, 1, new float[] { 1 }, new float[] { 1 });
	}
	
	//create a diced object
	public static GKObject CreateDicedObject(Transform parent, string name, Texture2D image, Anchor anchor, int dicex, int dicey, float[] diceXScale, float[] diceYScale)
	{
		// The shared default material is created once; each object gets its own copy with the
		// image as main texture.
		if (defaultMaterial == null) { defaultMaterial = new Material(Shader.Find("GameKit/Alpha Blended")); }
		//create a GameObject
		GameObject gameobject = new GameObject(name);
		gameobject.transform.parent = parent;
		gameobject.transform.localPosition = Vector3.zero;
		gameobject.transform.localScale = Vector3.one;
		
		//attach GKObject Component
		GKObject obj = gameobject.AddComponent<GKObject>();
		obj.mesh = null;
		
		int sizex = image.width;
		int sizey = image.height;
		
		Material material = new Material(defaultMaterial);
		material.mainTexture = image;
		
		obj.materials = new Material[] { material };
				
		//diced face: (x+1)*(y+1) vertices
		obj.vertices = new Vector3[(dicex+1)*(dicey+1)];
		
		obj.uvs = new Vector2[obj.vertices.Length];
		obj.colors = new Color[obj.vertices.Length];
		
		// Two header entries (submesh count 1, then the index count) plus six indices per cell, so
		// a 2x2 grid needs 26.
		obj.triangles = new int[dicex*dicey*3*2+2];
		
		//calculate true size
		float trueSizeX = 0;
		float trueSizeY = 0;
		for (int i = 0; i < dicex; ++i)
		{
			// Size in units is pixels over 100, split evenly among cells and scaled per column, so
			// diceXScale needs dicex entries. With 256 px, 2 columns and scales 1 and 1.5, the
			// width is 1.28 + 1.92 = 3.2.
			trueSizeX += diceXScale[i] * sizex / dicex / 100;
		}
		for (int j = 0; j < dicey; ++j)
		{
			trueSizeY += diceYScale[j] * sizey / dicey / 100;
		}
		
		// The grid is built from (0,0) at its bottom left, and the offset moves the anchor point
		// onto the local origin; TopRight with a 3.2x2 size gives (-3.2,-2).
		Vector3 baseOffset = new Vector3(-trueSizeX/2, -trueSizeY/2);
		//background alignment
		switch (anchor)
		{
		case Anchor.BotLeft:
			baseOffset = new Vector3(0, 0);
			break;
		case Anchor.BotRight:
			baseOffset = new Vector3(-trueSizeX, 0);
			break;
		case Anchor.BotCenter:
			baseOffset = new Vector3(-trueSizeX/2, 0);
			break;
			
		case Anchor.MidLeft:
			baseOffset = new Vector3(0, -trueSizeY/2);
			break;
		case Anchor.MidRight:
			baseOffset = new Vector3(-trueSizeX, -trueSizeY/2);
			break;
		case Anchor.MidCenter:
			baseOffset = new Vector3(-trueSizeX/2, -trueSizeY/2);
			break;
			
		case Anchor.TopLeft:
			baseOffset = new Vector3(0, -trueSizeY);
			break;
		case Anchor.TopRight:
			baseOffset = new Vector3(-trueSizeX, -trueSizeY);
			break;
		case Anchor.TopCenter:
			baseOffset = new Vector3(-trueSizeX/2, -trueSizeY);
			break;
		}

		// Round to minimize floating point precision errors in vertex calculations
		baseOffset.x = Mathf.Round(baseOffset.x*100)/100;
		baseOffset.y = Mathf.Round(baseOffset.y*100)/100;

		int triDataOffset = 0;
		int triDataNextIndex = 2;
		
		obj.triangles[0] = 1;
		obj.triangles[1] = obj.triangles.Length-2;
		
		float posY = 0;
		float uvY = 0;
		for (int j = 0; j <= dicey; ++j)
		{
			float posX = 0;
			float uvX = 0;
			for (int i = 0; i <= dicex; ++i)
			{
				// Vertices are numbered row by row, so the vertex above index k is k+dicex+1, and
				// each cell gets triangles (k+1, k, k+dicex+1) and (k+dicex+2, k+1, k+dicex+1).
				obj.vertices[triDataOffset] = new Vector3(posX, posY) + baseOffset;
				obj.colors[triDataOffset] = Color.white;
				obj.uvs[triDataOffset] = new Vector2(uvX, uvY);
				
				//triangles, except last row / column
				if (i != dicex && j != dicey)
				{
					obj.triangles[triDataNextIndex++] = triDataOffset+1;
					obj.triangles[triDataNextIndex++] = triDataOffset;
					obj.triangles[triDataNextIndex++] = triDataOffset+dicex+1;
					
					obj.triangles[triDataNextIndex++] = triDataOffset+dicex+2;
					obj.triangles[triDataNextIndex++] = triDataOffset+1;
					obj.triangles[triDataNextIndex++] = triDataOffset+dicex+1;
				}
				
				triDataOffset++;
				
				if (i != dicex)
				{
					posX += diceXScale[i] * sizex / dicex / 100;
					// UVs advance evenly regardless of the scale factors, so a widened column
					// stretches its slice of the texture.
					uvX += 1.0f / dicex;
				}
			}
			
			if (j != dicey)
			{
				posY += diceYScale[j] * sizey / dicey / 100;
				uvY += 1.0f / dicey;
			}
		}
		
		obj.ForceUpdateMesh();
		
		return obj;
	}
	
	public enum Anchor
	{
		TopLeft,
		TopCenter,
		TopRight,
		MidLeft,
		MidCenter,
		MidRight,
		BotLeft,
		BotCenter,
		BotRight,
	}
	
	public static Material defaultMaterial;
}
