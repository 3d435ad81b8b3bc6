/*
 * Builds the store's in-memory catalog from a decoded binary payload. Data.Parse turns the root
 * table into per-locale Language objects, in-app purchase descriptors and a Profile, then creates
 * the coin and bonus managers from the assembled Data. Each Language filters its books, indexes
 * them in booksCache, and resolves collection and category ID lists against that cache. Purchase,
 * completion and achievement flags live in preference stores keyed by a prefix plus the item's id
 * or key, and setters write only on change. Image paths share one cached resolution suffix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace BookStore.Structure
{
	public class Data
	{
		/// <summary>
		/// Cache behind RetinaSuffix; null means it has not been computed yet.
		/// </summary>
		private static string retinaSuffix = null;
		public Dictionary<string, Language> languages;
		public Profile profile;
		public Dictionary<string, InAppPurchase> inApps;

		public BonusManager bonusManager;
		public CoinsManager coinsManager;
		
		public static string RetinaSuffix
		{
			get
			{
				// Computed once from the screen size at first access and then reused, so a later
				// resolution change does not alter it. A 1334x750 screen has a longest side of
				// 1334, above 1200, giving @2x; a 1024x768 screen gives an empty suffix.
				if(retinaSuffix == null)
				{
					int maxSide = Mathf.Max(Screen.width, Screen.height);
					if(maxSide > 1200)
					{
						retinaSuffix = "@2x";
					}
					else
					{
						retinaSuffix = string.Empty;
					}
				}
				
				return retinaSuffix;
			}
		}
		
		/// <summary>
		/// Returns null when the bytes do not decode to a Hashtable, when the locales table is
		/// missing, or when any locale entry lacks a string key or a Hashtable value; no partial
		/// Data is returned in those cases. The inapps table is optional, and inApps stays null
		/// when it is absent.
		/// </summary>
		public static Data Parse(byte[] bytes)
		{
			Hashtable root = BOR.Decode(bytes) as Hashtable;
			if(root == null)
			{	
				return null;
			}
			
			Hashtable localesData = root["locales"] as Hashtable;
			
			if(localesData == null)
			{	
				return null;
			}
			
			Data bookStoreData = new Data();
			bookStoreData.languages = new Dictionary<string, Structure.Language>();
			
			foreach(DictionaryEntry pair in localesData)
			{
				var key = pair.Key as string;
				var value = pair.Value as Hashtable;
				
				if(key == null || value == null)
				{	
					return null;
				}

				// Each locale key maps to a fully built Language, which parses its books,
				// collections, categories, faq and banners in its constructor.
				bookStoreData.languages[key] = new Language(value);
			}

			Hashtable iapsData = root["inapps"] as Hashtable;			
			if(iapsData != null)
			{
				bookStoreData.inApps = new Dictionary<string, InAppPurchase>();
				foreach(DictionaryEntry pair in iapsData)
				{
					var iap = new InAppPurchase(pair.Key as string, pair.Value as Hashtable);
					// Keyed by the InAppPurchase id, which is the Hashtable key itself, so two
					// entries cannot share an id.
					bookStoreData.inApps.Add(iap.id, iap);
				}
			}
			
			// A missing Profile table still yields a Profile object, but its arrays stay null.
			bookStoreData.profile = new Profile(root["Profile"] as Hashtable);
			
			// The managers are created after languages, inApps and profile are assigned, so those
			// fields are already set on the Data they receive.
			bookStoreData.coinsManager = new CoinsManager(bookStoreData);
			bookStoreData.bonusManager = new BonusManager(bookStoreData);
			
			UserPreferences.instance.FirsTimeBooksLoaded = true;

			return bookStoreData;
		}

		private string _langSuffix;
		public string LanguageSuffix {
			get {
				return _langSuffix;
			}
			set {
				_langSuffix = value;
			}
		}

		/// <summary>
		/// Null when languages is unset or has no entry for LanguageSuffix.
		/// </summary>
		public Language CurrentLanguageData {
			get {
				if (languages == null || !languages.ContainsKey(LanguageSuffix))
					return null;
				
				return languages [LanguageSuffix];
			}
		}

		/// <summary>
		/// Looks up the purchase by id in inApps. The flag itself comes from
		/// InAppPurchase.IsPurchased, which reads preferences.
		/// </summary>
		public bool GetIsPurchased(string purchasable) {
			if (inApps[purchasable] != null)
				return inApps [purchasable].IsPurchased;
			return false;
		}

		public bool GetIsChecked(string purchasable) {
			if (inApps [purchasable] != null)
				return inApps [purchasable].IsChecked;
			return false;
		}

		/// <summary>
		/// Writes both flags through InAppPurchase, so a purchase state set here is also marked as
		/// checked. For consumable or subscription types the getters ignore the stored values and
		/// return false.
		/// </summary>
		public void SetIsPurchased(string purchasable, bool isPurchased) {
			if (inApps [purchasable] != null) {
				inApps [purchasable].IsPurchased = isPurchased;
				inApps [purchasable].IsChecked = true;
			}
		}		

		/// <summary>
		/// Copies per-book server fields into bookPrefs under keys made of a prefix and the book
		/// key; for example, the rate for book key abc goes to book-rate-abc. Only fields present
		/// in an entry are written, so absent fields keep their previous stored values. Entries
		/// without a key are skipped.
		/// </summary>
		public void UpdateBooksData(ArrayList dataList)
		{
			if (dataList == null || dataList.Count == 0)
				return;

			var booksIDForUpdate = new List<string>();

			for (int i = 0; i < dataList.Count; i++) {
				var bookHash = dataList [i] as Hashtable;

				var bookKey = bookHash.Get<string>("key", null);
				if (string.IsNullOrEmpty (bookKey))
					continue;

				if (bookHash.ContainsKey ("rate")) {
					var rate = bookHash.GetFloat ("rate", 0);
					UserPreferences.instance.bookPrefs.Set ("book-rate-" + bookKey, rate);
				}
				if (bookHash.ContainsKey ("user_rate")) {
					// user_rate is read as an int, defaulting to -1, and is stored as a float.
					var userRate = bookHash.GetInt ("user_rate", -1);
					UserPreferences.instance.bookPrefs.Set ("book-user-rate-" + bookKey, (float)userRate);
				}
				if (bookHash.ContainsKey ("purchased")) {
					var hasPurchased = bookHash.Get<bool> ("purchased", false);
					UserPreferences.instance.bookPrefs.Set ("is-purchased-" + bookKey, hasPurchased);
				}
				if (bookHash.ContainsKey ("favorite")) {
					var hasFavorite = bookHash.Get<bool> ("favorite", false);
					UserPreferences.instance.bookPrefs.Set ("is-liked-" + bookKey, hasFavorite);
				}
				if (bookHash.ContainsKey ("expires_at")) {
					var expiresAt = bookHash.GetInt ("expires_at", 0);
					UserPreferences.instance.bookPrefs.Set ("expires-at-" + bookKey, expiresAt);

					// Books that carry expires_at are collected so they can be moved toward the
					// front of the first category below.
					booksIDForUpdate.Add (bookKey);
				}
				if (bookHash.ContainsKey ("free")) {
					var isFree = bookHash.Get<bool> ("free", false);
					UserPreferences.instance.bookPrefs.Set ("book-is-free-" + bookKey, isFree);
				}
			}


			// Each collected book is removed and reinserted at index 2+i, which keeps the first
			// two entries in place. For [a,b,c,d,e] with d collected, removing d gives [a,b,c,e]
			// and inserting at index 2 gives [a,b,d,c,e]. FillCategory then rebuilds the Book
			// array in the new ID order.
			if (booksIDForUpdate.Count > 0 && CurrentLanguageData.categories [0].booksID != null) {
				List<string> all = CurrentLanguageData.categories [0].booksID.ToList ();

				for (int i = 0; i < booksIDForUpdate.Count; i++) {
					all.Remove (booksIDForUpdate [i]);
					all.Insert (2 + i, booksIDForUpdate [i]);
				}
				CurrentLanguageData.categories [0].booksID = all.ToArray ();
				CurrentLanguageData.FillCategory (CurrentLanguageData.categories [0]);
			}
		}
    }
	
	public class InAppPurchase
	{
		public string id;
		public string iosId;
		public string googleplayId;
		public string amazonId;
		public string localizedPriceString;
		public int coins;

		public decimal localizedPrice;
		
		public string type;
		
		/// <summary>
		/// Consumable and subscription items always report false, whatever is stored. Other types
		/// read is-purchased-purchasable- plus id, defaulting to false. The setter writes only when
		/// the value changes.
		/// </summary>
		public bool IsPurchased {
			get {
                if(type == "consumable" || type == "subscription")
                    return false;

                return Preferences.instance.prefs.Get<bool>("is-purchased-purchasable-" + id, false);
			}
			set {
                if(Preferences.instance.prefs.Get<bool>("is-purchased-purchasable-" + id, false) != value)
                    Preferences.instance.prefs.Set("is-purchased-purchasable-" + id, value);
			}
		}

		/// <summary>
		/// Same rules as IsPurchased, under the is-checked-purchasable- prefix.
		/// </summary>
		public bool IsChecked {
			get {
                if(type == "consumable" || type == "subscription")
					return false;

                return Preferences.instance.prefs.Get<bool>("is-checked-purchasable-" + id, false);
			}
			set {
                if(Preferences.instance.prefs.Get<bool>("is-checked-purchasable-" + id, false) != value)
                    Preferences.instance.prefs.Set("is-checked-purchasable-" + id, value);
			}
		}

		/// <summary>
		/// Expects a platforms table holding store-specific product ids. localizedPrice and
		/// localizedPriceString are not set here and keep their defaults (0 and null) until they
		/// are assigned.
		/// </summary>
		public InAppPurchase(string key, Hashtable data)
		{
			id = key;
			Hashtable platforms = data["platforms"] as Hashtable;
			iosId = platforms.Get<string>("appstore");
			googleplayId = platforms.Get<string>("googleplay");
			amazonId = platforms.Get<string>("amazon");

			type = data.Get<string>("type");
			coins = data.Get<int>("coins", 0);
		}
		
		public override string ToString()
		{
            return "id:" + id + "\niosID:" + iosId + "\ngoogleplayId:" + googleplayId + "\ntype:" + type + "\nlocalizedPrice:" + localizedPrice + "\nlocalizedPriceString:" + localizedPriceString;
		}
	}
	
	public class Help
	{
		public string title;
		public string description;
		
		/// <summary>
		/// Maps the answer field to description and the question field to title.
		/// </summary>
		public Help(Hashtable data)
		{
			description = data.Get<string>("answer");
			title = data.Get<string>("question");
		}
	}
	
	public class Banner
	{
		public string id;
		public string url;
		public int version;
		
		public Banner(Hashtable data)
		{
			id = data.Get<string>("id");
			url = data.Get<string>("url");
			version = data.GetInt("version", 0);
		}

        public string ImagePath {
			get {
				return "/banners/" + UserPreferences.instance.Language + "/" + id + Data.RetinaSuffix + ".jpg";
			}
		}
	}
	
	public class Task
	{
		public string id;
		public string description;
		public Type type;
		public int count;
        public Prefs.Data prefs;
		
		/// <summary>
		/// type, count and prefs are not set by this constructor and keep their defaults.
		/// </summary>
		public Task(Hashtable data)
		{
			id = data.Get<string>("id");
			description = data.Get<string>("description");
		}

		/// <summary>
		/// The base implementation always reports the task as incomplete.
		/// </summary>
		public virtual bool IsCompleted
		{
			get
			{
				return false;
			}
		}

		public enum Type: int
		{
			Default,
			EditProfile,
			LikeBook,
			RateBook,
			CompleteReadingBook,
			ReadingTime,
			ReadingDays,
			RepeatReading,
			ReadBookByID,
			ReadByType,
			ReadByCollection,
			ReadByCategory,
			ReadByTag,
		}
	}
	
	public class Language
	{
		public Book[] books;
		public Collection[] collections;
		public Category[] categories;
		public Banner[] banners;
		public Dictionary<string, Book> booksCache;
        public Dictionary<string, string> trialBooks;
		
		public Help[] helps;
		
		/// <summary>
		/// Books that are neither available nor purchased are dropped before indexing. They are
		/// therefore absent from books, booksCache and every category or collection that references
		/// them. Book keys must be unique, because booksCache.Add throws on a repeat.
		/// </summary>
		public Language(Hashtable data)
		{
            var bookIDForMoveToHead = new List<string>();
            // During early sessions (Session 0, 1 or 2), every book that is kept has IsNew
            // cleared.
            var isGuestSessionAvaliable = UserPreferences.instance.Session < 3;

			ArrayList booksData;
			
			booksCache = new Dictionary<string, Structure.Book>();
            booksData = data.Get<ArrayList>("books", null);
			
			if(booksData != null && booksData.Count > 0)
			{
				Book book = new Book();
                var listBooks = new List<Book>();
				
				for(int i = 0; i < booksData.Count; i++)
				{
                    book = new Book(booksData[i] as Hashtable) { language = this };

                    if (!book.IsAvailable && !book.IsPurchased)
                        continue;
                    
                    if (isGuestSessionAvaliable)
                        book.IsNew = false;
                    
                    listBooks.Add (book);
					booksCache.Add(book.key, book);

                    // Temporarily free books are remembered in order, so the first category can
                    // list them right after its first two entries.
                    if (book.IsTempFree) {
                        bookIDForMoveToHead.Add (book.key);
					}
				}

                books = listBooks.ToArray ();
			}

            trialBooks = new Dictionary<string, string>();
            Hashtable trialBooksData = data["trialbooks"] as Hashtable;
            if (trialBooksData != null)
            {
                foreach (DictionaryEntry pair in trialBooksData)
                {
                    // A trial pair is kept only when both its key and its value name books that
                    // survived filtering.
                    if (booksCache.ContainsKey(pair.Key as string) && booksCache.ContainsKey(pair.Value as string))
                    {
                        trialBooks.Add(pair.Key as string, pair.Value as string);
                    }
                }
            }

			ArrayList collectionsData = data.Get<ArrayList>("collections", null);
			
			if(collectionsData != null)
			{
				collections = new Collection[collectionsData.Count];
				for(int i = 0; i < collectionsData.Count; i++)
				{
					collections[i] = new Collection(collectionsData[i] as Hashtable);
					
					// Collections are resolved after booksCache is complete, so IDs of dropped
					// books do not appear in their books arrays.
					FillCollection(collections[i]);
				}
			}
			
			ArrayList categoriesData = data.Get<ArrayList>("categories", null);
			
			if(categoriesData != null)
			{
				categories = new Category[categoriesData.Count];
				for(int i = 0; i < categoriesData.Count; i++)
				{
					categories[i] = new Category(categoriesData[i] as Hashtable);

					// Only the first category is reordered, and each temporarily free book is
					// moved to index 2+j. If the list is too short for that index, Insert throws
					// and the exception is logged, and the book stays out of the list. For IDs [a]
					// and one free book x, x is removed and then cannot be inserted at index 2.
					if (i == 0 && categories[i].booksID != null) {
                        List<string> all = categories[i].booksID.ToList();

                        for (int j = 0; j < bookIDForMoveToHead.Count; j++) {
                            all.Remove (bookIDForMoveToHead [j]);
                            try {
                                all.Insert (2 + j, bookIDForMoveToHead [j]);
                            } catch (Exception e) {
                                NDebug.LogException (e);
                            }
						}
						categories[i].booksID = all.ToArray ();
					}

					FillCategory(categories[i]);
					
				}
			}

			ArrayList helpsData = data.Get<ArrayList>("faq", null);
			if(helpsData != null)
			{
				helps = new Help[helpsData.Count];
				
				for(int i = 0; i < helpsData.Count; i++)
				{
					helps[i] = new Help(helpsData[i] as Hashtable);
				}
			}
			
			ArrayList bannersData = data.Get<ArrayList>("banners", null);
			if(bannersData != null)
			{
				banners = new Banner[bannersData.Count];
				
				for(int i = 0; i < bannersData.Count; i++)
				{
					banners[i] = new Banner(bannersData[i] as Hashtable);
				}
			}
		}
		
		/// <summary>
		/// Replaces category.books with the cached Book for each ID, in ID order, and drops IDs
		/// that are not in booksCache; for IDs [a,x,b] with x not cached the result is [a,b]. With
		/// no IDs it returns early and leaves books unchanged.
		/// </summary>
		public void FillCategory(Category category)
		{
			if(category.booksID == null || category.booksID.Length < 1)
			{
				return;
			}
			
			category.books = System.Array.FindAll<Structure.Book>(
				
				System.Array.ConvertAll<string, Structure.Book>(category.booksID, (key) => {
				
				Book book = null;
				booksCache.TryGetValue(key, out book);
				
				return book;
				
			}), (b) => {return !(b == null);});
		}
		
		/// <summary>
		/// Same resolution as FillCategory, applied to a collection's IDs.
		/// </summary>
		public void FillCollection(Collection collection)
		{
			if(collection.booksID == null || collection.booksID.Length < 1)
			{
				return;
			}
			
			collection.books = System.Array.FindAll<Structure.Book>(
				
				System.Array.ConvertAll<string, Structure.Book>(collection.booksID, (key) => {
				
				Book book = null;
				booksCache.TryGetValue(key, out book);
				
				return book;
				
			}), (b) => {return !(b == null);});
		}
	}
	
	public class Level
	{
		public string id;
		public string title;
		public int booksCount;
        /// <summary>
        /// Must be assigned before IsCompleted is used, because the constructor leaves it null.
        /// </summary>
        public Prefs.Data prefs;

		public Level(Hashtable data)
		{
			id = data.Get<string>("id");
			title = data.Get<string>("title");
			booksCount = data.GetInt("books_count", 0);
		}
		
		public bool IsCompleted {
			get {
                return prefs.Get<bool>("is-level-complete-" + id, false);
			}
			// Writes only on change, and each change also stamps level-complete-time- plus id with
			// the current Unix time.
			set {
                if(prefs.Get<bool>("is-level-complete-" + id, false) != value)
                {
                    prefs.Set("is-level-complete-" + id, value);
                    prefs.Set("level-complete-time-" + id, UserPreferences.instance.UnixTimeNow());
                }
			}
		}
	}

	public class Avatar
	{
		public string id;
		public string title;
		public string image;
		public string trophyId;
		public int version;
		
		public Avatar(Hashtable data)
		{
			id = data.Get<string>("id");
			title = data.Get<string>("title");
			image = data.Get<string>("image");
			trophyId = data.Get<string>("trophy_id");
			version = data.GetInt("version", 0);
		}
		
		public bool IsAchieved {
			get {
                return false;
			}
			// Writes only on change and records the time of the change under avatar-achieve-time-
			// plus id.
			set {
                if(Preferences.instance.prefs.Get<bool>("is-avatar-achieved-" + id, false) != value){
                    Preferences.instance.prefs.Set("is-avatar-achieved-" + id, value);
                    Preferences.instance.prefs.Set("avatar-achieve-time-" + id, UserPreferences.instance.UnixTimeNow());
                }
			}
		}

		public string ImagePath {
			get {
				return "/avatars/" + id + Data.RetinaSuffix + ".png";
			}
		}
	}

	public class Trophy
	{
		public string id;
		public string title;
		public int version;

		public Trophy(Hashtable data)
		{
			id = data.Get<string>("id");
			title = data.Get<string>("title");
			version = data.GetInt("version", 0);
		}
		
		public bool IsOpen {
			get {
                return false;
			}
			set {

			}
		}

		public string ImagePath {
			get {
				return "/trophy/" + id + Data.RetinaSuffix + ".png";
			}
		}
	}
	
	public class Profile
	{
		public Level[] levels;
		public Task[] tasks;
		public Avatar[] avatars;
		public Trophy[] trophies;

		/// <summary>
		/// A null table leaves all four arrays null. In a non-null table, each missing list leaves
		/// only its own array null.
		/// </summary>
		public Profile(Hashtable data)
		{
			if(data == null)
				return;

			ArrayList avatarsData = data.Get<ArrayList>("Avatars", null);
			if(avatarsData != null)
			{
				avatars = new Avatar[avatarsData.Count];
				for(int i = 0; i < avatars.Length; i++)
				{
					avatars[i] = new Avatar(avatarsData[i] as Hashtable);
				}
			}
			
			ArrayList levelsData = data.Get<ArrayList>("Levels", null);
			if(levelsData != null)
			{
				levels = new Level[levelsData.Count];
				for(int i = 0; i < levels.Length; i++)
				{
					levels[i] = new Level(levelsData[i] as Hashtable);
				}
			}
			
			ArrayList tasksData = data.Get<ArrayList>("Tasks", null);
			if(tasksData != null)
			{
				tasks = new Task[tasksData.Count];
				for(int i = 0; i < tasks.Length; i++)
				{
					tasks[i] = new Task(tasksData[i] as Hashtable);
				}
			}
			
			ArrayList trophiesData = data.Get<ArrayList>("Trophy", null);
			if(trophiesData != null)
			{
				trophies = new Trophy[trophiesData.Count];
				for(int i = 0; i < trophies.Length; i++)
				{
					trophies[i] = new Trophy(trophiesData[i] as Hashtable);
				}
			}
		}
	}

	public class Collection
	{
		public string key;
		public string title;
		public string[] booksID;
		public string description;
		public Book.Type type;
		public string inapp;
		public int coverVersion;
		public Book[] books;
		public bool visible;

		public Collection(Hashtable data)
		{
			key = data.Get<string>("key");
			title = data.Get<string>("title");
			description = data.Get<string>("description");
			inapp = data.Get<string>("inapp", null);
			visible = data.Get<bool>("visible", false);

			coverVersion = data.GetInt("images_version", 0);

			// An absent or unrecognized book_type maps to Undefined.
			var bookType = data["book_type"] as string;

			switch (bookType) {
			case "2d_book":
				this.type = Book.Type.Book2D;
				break;
			case "3d_book":
				this.type = Book.Type.Book3D;
				break;
			case "audiobook":
				this.type = Book.Type.AudioBook;
				break;
			case "interactive_cartoon":
				this.type = Book.Type.InteractiveСartoon;
				break;
			case "all":
				this.type = Book.Type.AllBooks;
				break;
			default:
				this.type = Book.Type.Undefined;
				break;
			}

			// booksID stays null when the books list is absent, and FillCollection then leaves
			// books unset.
			ArrayList booksData = data.Get<ArrayList>("books", null);
			if(booksData != null) {
				booksID = new string[booksData.Count];
				for(int i = 0; i < booksData.Count; i++)
					booksID[i] = booksData[i] as string;
			}
		}

		public string CoverPath {
			get {
				return "/covers/" + UserPreferences.instance.Language + "/collection-" + key + Data.RetinaSuffix + ".jpg";
			}
		}

		public bool IsPurchased {
			get {
                return Preferences.instance.prefs.Get<bool>("is-purchased-collection-" + key, false);
			}
			// Writes only on change and records purchase-time-collection- plus key, which
			// PurchaseTime reads back as 0 when it was never set.
			set {
                if(Preferences.instance.prefs.Get<bool>("is-purchased-collection-" + key, false) != value){
                    Preferences.instance.prefs.Set("is-purchased-collection-" + key, value);
                    Preferences.instance.prefs.Set("purchase-time-collection-" + key, UserPreferences.instance.UnixTimeNow());
                }
			}
		}

        public int PurchaseTime {
            get {
                return Preferences.instance.prefs.Get<int>("purchase-time-collection-" + key, 0);
            }
        }
	}
	
	public class Category
	{
		public string title;
        public Book.Type type;
		public string[] booksID;
		public Book[] books;

		public Category(Hashtable data)
		{
			title = data.Get<string>("title");

			// Same book_type mapping as Collection, with Undefined for missing or unknown values.
			var bookType = data["book_type"] as string;

			switch (bookType) {
			case "2d_book":
				this.type = Book.Type.Book2D;
				break;
			case "3d_book":
				this.type = Book.Type.Book3D;
				break;
			case "audiobook":
				this.type = Book.Type.AudioBook;
				break;
			case "interactive_cartoon":
				this.type = Book.Type.InteractiveСartoon;
				break;
			case "all":
				this.type = Book.Type.AllBooks;
				break;
			default:
				this.type = Book.Type.Undefined;
				break;
			}

			ArrayList booksData = data.Get<ArrayList>("books", null);
			if(booksData != null)
			{
				booksID = new string[booksData.Count];
				for(int i = 0; i < booksData.Count; i++)
					booksID[i] = booksData[i] as string;
			}
		}

        /// <summary>
        /// Leaves every field at its default, with no title, type mapping or book IDs.
        /// </summary>
        public Category(){}
	}
}
