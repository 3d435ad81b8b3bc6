/*
 * Drives the book Player from a test UI: it loads a book from a local default path or, by name,
 * from the server field, fades a cover screen in and out, and builds a contents menu with one
 * button per scene of the loaded project. The player's state is saved to Prefs under a per-book
 * key on unload, pause and quit, and that saved state is passed back into the next load of that
 * key. While a book is loaded, the store binding is wired to local stubs that record rating and
 * purchase in two flags and return a fixed price.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using BookPlayer;

namespace PlayerTest
{
	public class PlayerTest : MonoBehaviour
	{
		public CanvasGroup fadeScreen;
		public Player player;
		public PlayerStoreBinding playerStoreBinding;
		public GameObject uiGo;
		public GameObject uiBook;
		public Button loadButton;
		public InputField inputField;
		public BuildDate buildDate;
		public ToggleGroup language;
		public Toggle lowQuality;
		public Toggle defaultArPaintToggle;
		public Toggle multitouchToggle;
		public GameObject contents;
		public GameObject contentsWrapper;
		public GameObject contentsButton;
		public string locale = "default";
		// The development server that LoadBook fetches books given by name from.
		public string server = "http://192.168.110.31/builds/out/";

		//
		//PlayerOperation Calls (hand writing)
		//
		public void SetLanguage( string locale )
		{
			// Kept in the field as well as on the player because every load copies this field onto
			// the player again.
			this.locale = locale;
			this.player.locale = locale;
		}

		public void ToggleDefaultArPaint()
		{
			this.player.arDefaultPainting = this.defaultArPaintToggle.isOn;
		}
		
		void Start()
		{
			// Multitouch is switched off before its toggle is set from Input, so the toggle always
			// starts unchecked.
			Application.targetFrameRate = 30;
			Input.multiTouchEnabled = false;

			this.contents.SetActive( false );
			this.uiBook.SetActive( false );
			this.uiGo.SetActive( true );
			this.fadeScreen.gameObject.SetActive( true );
			this.player.locale = this.locale;

			this.defaultArPaintToggle.isOn = this.player.arDefaultPainting;
			this.multitouchToggle.isOn = Input.multiTouchEnabled;

			// Sets the callback on the player's own store binding, not the playerStoreBinding
			// field, and only logs the screenshot path.
			this.player.playerStoreBinding.onScreenshot = (string path) => {
				Debug.Log( "Screenshot "+ path );
			};
		}
		
		private void LoadDefault()
		{
			this.contents.SetActive( false );
			this.uiBook.SetActive( false );
			this.uiGo.SetActive( false );
			this.player.locale = this.locale;

			string bookFile = "out";
			// In the editor the book is read from prepare/out two folders above the data folder;
			// in a build, from out under StreamingAssets.
			string bookPath = Application.dataPath+ "/../../" +"prepare/out";
			if(!Application.isEditor) 
			{
				bookPath = Application.streamingAssetsPath + "/" + bookFile;
			}

			if( this.lowQuality.isOn ) 
			{
				// The low-quality toggle selects the variant of the book with -lowres appended to
				// its path.
				bookPath += "-lowres";
			}

			this.player.developerMode = true;

			this.LoadPlayerStoreBinding();

			// On success the state is tagged with the book id, the contents are rebuilt, the build
			// date suffix shows the book's build time when one is known, and the cover fades out
			// via alpha 1 - f before the book UI is shown.
			this.player.Load( bookFile, bookPath, () => 
			{
				this.player.state["id"] = bookFile;
				this.UpdateContents();

				if( this.buildDate != null && this.player.builtTime.Ticks > 0 )
				{
					this.buildDate.Suffix = ", Book: " + this.player.builtTime.ToString( "MMM dd HH:mm:ss yyyy" );
				}
				else if( this.buildDate != null )
				{
					this.buildDate.Suffix = string.Empty;
				}

				Tween.Value( 0.5f, 0f )
					.OnUpdate( (float f) =>	this.fadeScreen.alpha = 1.0f - f )
					.OnComplete( () => {
						this.fadeScreen.gameObject.SetActive( false );
						this.uiBook.SetActive( true );
					} )
					.Start();
			}, 
			(Player.Error error) => 
			{
				// Error
				this.UnloadBook();

				// Unlike the named-book path, the error here re-shows the load UI and cover
				// straight away instead of waiting for the unload fade to finish.
				this.uiGo.SetActive( true );
				this.fadeScreen.gameObject.SetActive( true );
			},
			Prefs.Get<System.Collections.Hashtable>( "book-state-" + bookFile ) );
		}

		public void LoadBook()
		{
			// A missing or empty input field falls back to the default local book.
			if( this.inputField == null || string.IsNullOrEmpty( this.inputField.text ) ) 
			{
				this.LoadDefault();
				return;
			}

			string bookFile = this.inputField.text;
			// Books given by name are fetched from the development server, not from local files.
			string bookPath = this.server + bookFile;
			this.uiGo.SetActive( false );

			if( this.lowQuality.isOn ) 
			{
				bookPath += "-lowres";
			}

			this.player.developerMode = true;

			this.LoadPlayerStoreBinding();

			this.player.Load( bookFile, bookPath, () => 
			{
				this.player.state["id"] = bookFile;
				this.UpdateContents();

				if( this.buildDate != null && this.player.builtTime.Ticks > 0 )
				{
					this.buildDate.Suffix = ", Book: " + this.player.builtTime.ToString( "MMM dd HH:mm:ss yyyy" );
				}
				else if( this.buildDate != null )
				{
					this.buildDate.Suffix = string.Empty;
				}

				Tween.Value( 0.5f, 0f )
					.OnUpdate( (float f) =>	this.fadeScreen.alpha = 1.0f - f )
					.OnComplete( () => {
						this.fadeScreen.gameObject.SetActive( false );
						this.uiBook.SetActive( true );
					} )
					.Start();
			}, 
			(Player.Error error) =>
			{
				// Only unloads; the load UI comes back through UnloadBook's completion.
				this.UnloadBook();
			},
			Prefs.Get<System.Collections.Hashtable>( "book-state-" + bookFile ) );
		}
	
		public void UnloadBook()
		{
			// Saving must come first, since SaveBookState writes only while the player is still
			// loaded.
			this.SaveBookState();

			this.uiBook.SetActive( false );
			this.fadeScreen.gameObject.SetActive( true );
			// The cover starts transparent and its alpha follows the tween value; only when the
			// fade completes is the player unloaded, after which the toggle, contents, load UI and
			// input text are reset.
			this.fadeScreen.alpha = 0f;

			Tween.Value( 0.5f, 0f )
				.OnUpdate( (float f) => this.fadeScreen.alpha = f )
				.OnComplete( () => {
				this.player.Unload( () =>
				{
					this.defaultArPaintToggle.isOn = this.player.arDefaultPainting;
					this.UpdateContents();

					this.uiGo.SetActive( true );
					this.inputField.text = string.Empty;
				});
			})
				.Start();

			// Runs right away, before the fade and unload have finished.
			this.UnloadPlayerStoreBinding();
		}

		private void UpdateContents()
		{
			// Destroy contents
			this.contentsButton.SetActive( false );

			// Destroys every earlier button but keeps the template, which is hidden and then
			// cloned once per scene.
			foreach( Transform child in this.contentsWrapper.transform ) 
			{
				if( child.gameObject != this.contentsButton ) 
				{
					Destroy( child.gameObject );
				}
			}

			if( this.player.project != null && this.player.project.scenes != null ) 
			{
				for( int i = 0, n = this.player.project.scenes.Length; i < n; ++i ) 
				{
					this.CreateContentsButton( this.player.project.scenes[ i ] );
				}
			}
		}

		private void CreateContentsButton( Scene scene )
		{
			string title = scene.name;
			// Popup titles get a yellow rich-text colour and HUD or HUDPopup titles a red one;
			// other scene types keep a plain title.
			if( scene.type == Scene.Type.Popup ) 
			{
				title = "<color=#c0c000>"+ title +"</color>";
			}
			else if( scene.type == Scene.Type.HUD || scene.type == Scene.Type.HUDPopup ) 
			{
				title = "<color=#ff0000>"+ title +"</color>";
			}

			GameObject go = GameObject.Instantiate( this.contentsButton );
			// Naming the button by scene id lets ShowContents compare it with the current scene
			// and popup ids.
			go.name = scene.id.ToString();
			go.transform.SetParent( this.contentsWrapper.transform );
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			go.transform.GetChild( 0 ).GetComponent<Text>().text = title;
			go.GetComponent<Button>().onClick.AddListener( () => 
			{
				this.HideContents();

				// While a fullscreen popup is open, a click only closes it and does not navigate.
				if( this.player.GetCurrentPopup() != null && this.player.GetCurrentPopup().fullscreen ) 
				{
					this.player.HidePopup();
					return;
				}

				// A language change reloads the book without this menu: its scene of the same id.
				scene = this.player.project.references[ scene.id ] as Scene;

				if( scene.type == Scene.Type.Popup ) 
				{
					this.player.ShowPopup( scene );
				}
				else 
				{
					this.player.SwitchToScene( scene, null, false );
				}
			});
			go.SetActive( true );
		}

		public void ShowContents()
		{
			this.contents.SetActive( true );

			if( this.player.project != null ) 
			{
				string currentId = null;
				if( this.player.GetCurrentScene() != null ) 
				{
					currentId = this.player.GetCurrentScene().id.ToString();
				}

				string currentPopupId = null;
				if( this.player.GetCurrentPopup() != null ) 
				{
					currentPopupId = this.player.GetCurrentPopup().id.ToString();
				}

				// First child is template
				for( int i = 0, n = this.contentsWrapper.transform.childCount; i < n; ++i ) 
				{
					Transform t = this.contentsWrapper.transform.GetChild( i );
					if( t.gameObject == this.contentsButton ) 
					{
						continue;
					}

					// Disables the buttons of the current scene and the current popup; a null id
					// never matches a name.
					t.GetComponent<Button>().interactable = t.name != currentId && t.name != currentPopupId;

					// Index i - 1 relies on the template being the first child and the buttons
					// following in project scene order.
					Scene scene = this.player.project.scenes[ i - 1 ];

					string subtitle = string.Empty;
					if( scene.type == Scene.Type.Scene2D || scene.type == Scene.Type.Scene3D ) 
					{
						// Only 2D and 3D scenes can show "disabled"; every other type gets an
						// empty subtitle.
						subtitle = scene.isEnabled ?  string.Empty : "disabled";
					}

					t.GetChild( 1 ).GetComponent<Text>().text = subtitle;
				}
			}
		}

		public void HideContents()
		{
			this.contents.SetActive( false );
		}

		//
		// Lifecycle
		//
		private void SaveBookState()
		{
			// The state of a loaded book, which the next load of the same book is handed.
			if( this.player.Loaded )
			{
				// The key uses the player's projectId, and loading reads a key built from the
				// requested book name.
				Prefs.Set( "book-state-" + this.player.projectId, this.player.state );
				Prefs.Save();
			}
		}

		void OnApplicationPause( bool paused )
		{
			this.SaveBookState();
		}
		
		void OnApplicationQuit() 
		{
			this.SaveBookState();
		}

		//
		// Player Store Binding
		//
		bool isRated = false;
		/// <summary>
		/// Reset to false on each load and set to true by OnRate and OnPurchaseBook; the binding
		/// reads them through IsRated and IsBookPurchased.
		/// </summary>
		bool isPurchased = false;
		
		private void LoadPlayerStoreBinding()
		{
			if( this.playerStoreBinding == null ) 
			{
				return;
			}

			this.isRated = false;
			this.isPurchased = false;
			
			this.playerStoreBinding.isRated = this.IsRated;
			this.playerStoreBinding.currentBookPrice = this.CurrentBookPrice;
			this.playerStoreBinding.isBookPurchased = this.IsBookPurchased;
			// These handlers are removed again in UnloadPlayerStoreBinding, which UnloadBook
			// calls.
			this.playerStoreBinding.onRate += this.OnRate;
			this.playerStoreBinding.onOpenSocialPage += this.OnOpenSocialPage;
			this.playerStoreBinding.onOpenUrl += this.OnOpenUrl;
			this.playerStoreBinding.onPurchaseBook += this.OnPurchaseBook;
		}
		
		private void UnloadPlayerStoreBinding()
		{
			if( this.playerStoreBinding == null ) 
			{
				return;
			}
			
			this.playerStoreBinding.isRated = null;
			this.playerStoreBinding.currentBookPrice = null;
			this.playerStoreBinding.isBookPurchased = null;
			this.playerStoreBinding.onRate -= this.OnRate;
			this.playerStoreBinding.onOpenSocialPage -= this.OnOpenSocialPage;
			this.playerStoreBinding.onOpenUrl -= this.OnOpenUrl;
			this.playerStoreBinding.onPurchaseBook -= this.OnPurchaseBook;
		}

		private bool IsRated()
		{
			return isRated;
		}
		
		private bool IsBookPurchased()
		{
			return isPurchased;
		}
		
		private void OnRate( Action onComplete )
		{
			isRated = true;
			
			if( onComplete != null ) 
			{
				onComplete();
			}
		}
		
		private void OnOpenSocialPage( string url, Action onComplete )
		{
			// The URL is trimmed before opening and the callback runs right after, without waiting
			// for any result.
			Application.OpenURL( url.Trim() );
			
			if( onComplete != null ) 
			{
				onComplete();
			}
		}
		
		private void OnOpenUrl( string url )
		{
			Application.OpenURL( url.Trim() );
		}
		
		private void OnPurchaseBook( PlayerStoreBinding.PurchaseType purchaseType, Action onComplete )
		{
			// The purchase type is ignored, and any purchase succeeds at once.
			isPurchased = true;
			
			if( onComplete != null ) 
			{
				onComplete();
			}
		}
		
		private string CurrentBookPrice()
		{
			// The binding is always given this fixed price text.
			return "$ 1.99";
		}
	}
}
