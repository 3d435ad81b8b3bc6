/*
 * Serializable font data stored in a GKDataFonts asset: per-font metrics, material pages, source
 * page sizes and GUIDs, and glyph records with kerning entries.
 */
using UnityEngine;
using System.Collections;

[System.SerializableAttribute]
public class GKDataCharInfo
{
	public int 		id;
	public int 		x;
	public int 		y;
	public int 		width;
	public int 		height;
	public int 		xOffset;
	public int 		yOffset;
	public int 		xAdvance;
	public int 		page;
	public int 		srcPage;
	public Vector2 	uv0;
	public Vector2 	uv1;
	public Vector2 	uv2;
	public Vector2 	uv3;
	public GKDataCharKerning[] kernings;
}

[System.SerializableAttribute]
public class GKDataCharKerning
{
	public int 		id;
	public float	kerning;
}

[System.SerializableAttribute]
public class GKDataCharPage
{
	public Material	material;
}

[System.SerializableAttribute]
public class GKDataCharPageSrc
{
	public string	materialGUID;
	
	public string	textureGUID;
	public int		width;
	public int		height;
}

[System.SerializableAttribute]
public class GKDataFont
{
	public string						faceGUID;
	
	public string						name;
	public int							lineHeight;
	public int							baseHeight;
	public int							size;
	public bool							isAscii = true;
	public float						charSpacing;

	public GKDataCharPage[]				pages;
	public GKDataCharPageSrc[]			srcPages;
	public GKDataCharInfo[]				chars;
	
	/// <summary>
	/// These lookups are not serialized, so they stay null after the asset loads until code fills
	/// them.
	/// </summary>
	[System.NonSerialized]
	public Hashtable					id2char;
	[System.NonSerialized]
	public GKDataCharInfo[]				ascii;
}

[System.SerializableAttribute]
public class GKDataFonts : ScriptableObject
{
	/// <summary>
	/// Fonts held by the asset; as a ScriptableObject it can be saved as its own project asset.
	/// </summary>
	public GKDataFont[] fonts;
}
