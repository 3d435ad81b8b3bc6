/*
 * Builds a jigsaw puzzle from a hashtable of piece records and fires a completion callback once
 * every piece reports placed. Create adds one Piece component per record and parents it either to
 * a horizontal scroll panel or, when place_around is set, to the board, where the pieces are
 * shuffled and spread around the board's edges. Each piece gets a reference back to this
 * component, and CheckCompletion reads the pieces array, which is null until Create has run.
 * OnEnable and LateUpdate size the scroll panel during a short window after enabling, and
 * OnDisable destroys every object parented to the board and panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace BookPlayer.Popups.Jigsaw
{
	public class Jigsaw : MonoBehaviour
	{
		public Player player;
		public Shader shader;
		public RectTransform board;
		public UnityEngine.UI.RawImage image;
		public RectTransform panelContent;
		public UnityEngine.UI.CustomScrollRect panelScrollRect;
		public AnimatedHorizontalLayoutGroup panelHorizontalLayout;
		public Canvas jigsawCanvas;
		public Shader defaultImageShader;
		public Shader whiteImageShader;

		[NonSerialized]
		public Piece[] pieces;

		[NonSerialized]
		public AudioClip pickAudio;

		[NonSerialized]
		public AudioClip matchAudio;

		[NonSerialized]
		public AudioClip rotationAudio;

		[NonSerialized]
		public bool placeAround;

		//
		// Internal
		//
		private Action onComplete;
		/// <summary>
		/// Stays false for 0.25 s after OnEnable, or until LateUpdate has resized the scroll view
		/// once; while false, LateUpdate keeps checking the content width.
		/// </summary>
		private bool sizeUpdated;

		//
		// Public API
		//
		public void CheckCompletion()
		{
			// Returns at the first piece not yet placed; with zero pieces the callback runs at
			// once, and it runs again on each later call while all pieces stay placed.
			foreach( var piece in this.pieces ) 
			{
				if( !piece.placed ) 
				{
					return;
				}
			}

			if( this.onComplete != null ) 
			{
				this.onComplete();
			}
		}

		public void SetSortingOrder( int sortingOrder )
		{
			this.jigsawCanvas.sortingOrder = sortingOrder;
		}

		public void Create( Scene scene, Texture2D image, Hashtable data, Material[] atlasMaterials, Action onComplete )
		{
			this.panelHorizontalLayout.animate = false;

			this.image.texture = image;
			this.onComplete = onComplete;

			// Any value other than "white", including a missing key (null), falls through to the
			// default shader.
			switch( scene.data.Get<string>( "background_mode", null ) ) {
				default:
				case "color":
					this.image.material.shader = this.defaultImageShader;
					break;

				case "white":
					this.image.material.shader = this.whiteImageShader;
					break;
			}

			this.image.color = new Color( 1f, 1f, 1f, scene.data.GetFloat( "background_opacity", 0.25f ) );

			this.placeAround = scene.data.Get<bool>( "place_around", false );
			// Without place_around the image is lifted 93 units, and the board is moved to the
			// same position so pieces line up with the picture.
			this.image.transform.localPosition = new Vector3( 0, this.placeAround ? 0 : 93 );
			this.board.transform.localPosition = this.image.transform.localPosition;

			this.panelScrollRect.gameObject.SetActive( !this.placeAround );

			ArrayList p = data["pieces"] as ArrayList;
			this.pieces = new Piece[p.Count];

			GameObject[] gos = new GameObject[p.Count];

			for( int i = 0; i < p.Count; ++i )
			{
				Hashtable h = p[i] as Hashtable;
				// A non-negative duplicate_index makes this record borrow its shape (w, h,
				// vertices, uv1, opaque_data) from that other record, while x, y, uv0 and atlas
				// stay its own; e.g. record 5 with duplicate_index 2 uses record 2's vertices at
				// its own x and y.
				int duplicateIndex = h.Get<int>( "duplicate_index" );
				Hashtable o = h;
				if( duplicateIndex >= 0 ) {
					o = (p[duplicateIndex] as Hashtable);
				}

				var go = new GameObject();
				go.layer = this.gameObject.layer;
				go.transform.SetParent( this.placeAround ? this.board : this.panelContent );
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				gos[i] = go;

				var piece = go.AddComponent<Piece>();
				piece.material = atlasMaterials[ h.Get<int>( "atlas" ) ];
				piece.jigsaw = this;
				piece.x = h.Get<int>( "x" );
				piece.y = h.Get<int>( "y" );
				piece.width = o.Get<int>( "w" );
				piece.height = o.Get<int>( "h" );
				piece.vertices = o.Get<Vector3[]>( "vertices" );
				piece.uv0 = h.Get<Vector2[]>( "uv0" );
				piece.uv1 = o.Get<Vector2[]>( "uv1" );
				piece.opaqueData = o.Get<byte[]>( "opaque_data" );

				// Must set min size so panel is scrollable
				var layoutElement = piece.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
				layoutElement.minWidth = 160f;
				layoutElement.minHeight = 160f;

				piece.transform.localScale = new Vector3( 1f, 1f, 1f );
				this.pieces[ i ] = piece;

				if( this.placeAround ) {
					piece.OnPanel = false;
				}
			}

			// Shuffle the panel's sibling order, giving a different one on each run.
			Shuffle( gos );

			// Writes the shuffled order back as sibling indices so the panel's children appear in
			// that order.
			for( int i = 0; i < gos.Length; ++i ) {
				gos[i].transform.SetSiblingIndex( i );
			}
			if( this.placeAround ) 
			{
				// Shuffle pieces
				Shuffle( this.pieces );

				// One step of space per piece along the board's perimeter, capped at 1000, and
				// piece size capped at about 183.3; e.g. 20 pieces give space 179.2 and width
				// 179.2, while 10 pieces give space 358.4 and width 183.33.
				float perimeter = 3584f; // 1024 * 2 + 768 * 2
				float space = Mathf.Min( perimeter / this.pieces.Length, 1000f );
				float pieceWidth = Mathf.Min( space, 183.33333333f );

				List<Piece> line = new List<Piece>();
				int lastLine = 0;
				// Scene padding is scaled by 0.1 / 0.0305, then half a piece width is added, which
				// pushes each piece outward from the edge it sits on.
				float padding = scene.data.GetFloat( "padding", 0 ) * 0.1f / 0.0305f + pieceWidth / 2f;
				// Starting half a step in centres the first piece in its slot; e.g. with space
				// 179.2 the first piece sits at dist 89.6, x = -422.4 on the bottom edge.
				float dist = space / 2f;

				for( int i = 0; i < this.pieces.Length; ++i ) 
				{
					Piece piece = this.pieces[ i ];
					piece.rectTransform.sizeDelta = new Vector2( pieceWidth, pieceWidth );

					float posX;
					float posY;
					int curLine = 0;

					// The distance runs along the bottom edge (x from -512 to 512), then up the
					// right edge, then along the top edge left to right, then up the left edge.
					if( dist < 1024f ) {
						posX = dist - 512f;
						posY = -384f - padding;
						curLine = 0;
					}
					else if( dist < 1792f) {
						posX = 512f + padding;
						posY = dist - 1024f - 384f;
						curLine = 1;
					}
					else if( dist < 2816f ) {
						posX = dist - 1024f - 768f - 512f;
						posY = 384f + padding;
						curLine = 2;
					}
					else {
						posX = -512f - padding;
						posY = dist - 1024f - 768f - 1024f - 384f;
						curLine = 3;
					}

					piece.name = i.ToString();
					piece.transform.localPosition = new Vector2( posX, posY );
					dist += space;

					// When a piece falls on a new edge, the pieces collected for the previous edge
					// are centred first (along x for the bottom and top edges, along y for the
					// sides), and only then is this piece added to the emptied list.
					if( curLine != lastLine ) {
						AlignLine( line, lastLine == 0 || lastLine == 2 );
						lastLine = curLine;
					}
					line.Add( piece );
				}
				// Centres the pieces gathered for the last edge reached along the y axis.
				AlignLine( line, false );
			}
		}

		private static void Shuffle<T>( T[] items )
		{
			// Fisher–Yates shuffle: the int Random.Range excludes its max, so j falls in [0, i].
			for( int i = items.Length - 1; i > 0; --i ) {
				int j = UnityEngine.Random.Range( 0, i + 1 );
				T tmp = items[ i ];
				items[ i ] = items[ j ];
				items[ j ] = tmp;
			}
		}

		private void AlignLine( List<Piece> line, bool horizontal )
		{
			if( line.Count > 0 ) 
			{
				if( horizontal ) 
				{
					// Shifts the group so the midpoint of its first and last piece lands on 0;
					// e.g. bottom-edge x values from -422.4 to 473.6 have midpoint 25.6, so every
					// piece moves by -25.6.
					float newPos = -(line[ 0 ].transform.localPosition.x + line[ line.Count - 1 ].transform.localPosition.x) / 2f;
					line.ForEach((Piece e) => {
						e.transform.localPosition = e.transform.localPosition + new Vector3( newPos, 0f );
					});
				} 
				else 
				{
					float newPos = -(line[ 0 ].transform.localPosition.y + line[ line.Count - 1 ].transform.localPosition.y) / 2f;
					line.ForEach((Piece e) => {
						e.transform.localPosition = e.transform.localPosition + new Vector3( 0f, newPos );
					});
				}
				
				// Empties the list so it can collect the next edge.
				line.Clear();
			}
		}

		void OnEnable()
		{
			// We must adjust dynamically layout size
			((RectTransform)this.panelScrollRect.transform).SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, 1694f );
			// Resets the panel to a fixed width and content height, scrolls to the start, then
			// opens a 0.25 s window in which LateUpdate may correct the width.
			this.panelContent.sizeDelta = new Vector2( 0, 220 );
			this.panelScrollRect.horizontalNormalizedPosition = 0f;

			this.sizeUpdated = false;

			Tween.Delay( 0.25f, () => { 
				this.sizeUpdated = true;
			} ).Start();
		}

		void LateUpdate()
		{
			if( !this.sizeUpdated ) {
				// If negative it means we have to provide additional space 
				if( this.panelContent.sizeDelta.x < -100f ) {
					RectTransform scrollMain = (RectTransform)this.panelScrollRect.transform;
					scrollMain.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, scrollMain.sizeDelta.x + this.panelContent.sizeDelta.x );
					this.sizeUpdated = true;
				}
			}
		}

		void OnDisable()
		{
			// Destroys the piece objects that Create made in either parent; the pieces array still
			// holds references to them afterwards.
			foreach( Transform child in this.board.transform ) {
				Destroy( child.gameObject );
			}
			foreach( Transform child in this.panelContent.transform ) {
				Destroy( child.gameObject );
			}
		}
	}
}
