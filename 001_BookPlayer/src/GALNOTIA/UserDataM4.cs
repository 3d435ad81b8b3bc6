/*
 * Holds static user state. LoadCoinsBooks clears both catalogue sync flags so the sync steps run
 * again, then initialises the shared BooksManager. It reads the user ID and coin counters from
 * BookStorePrefs and collects the product IDs of free or pre-opened books. It also collects their
 * numeric IDs from booksDict.
 */
using System.Collections.Generic;

namespace GALNOTIA
{
	public class UserDataM4
	{
		public static BooksManager booksManager = new BooksManager();
		
		/// <summary>
		/// Books missing from this map are left out of listBooksWithNewID.
		/// </summary>
		private static Dictionary<string, string> booksDict = new Dictionary<string, string>() {
			{"com.dorvitia.bookstorenew.three_pigs", "376"},
			{"com.dorvitia.bookstorenew.seven_goats", "380"},
			{"com.dorvitia.bookstorenew.mother_hulda", "381"},
			{"com.dorvitia.bookstorenew.cinderella", "382"},
			{"com.dorvitia.bookstorenew.the_turnip", "377"},
			{"com.dorvitia.bookstorenew.the_princess", "378"},
			{"com.dorvitia.bookstorenew.mansion", "383"},
			{"com.dorvitia.bookstorenew.three_bears", "375"},
			{"com.dorvitia.bookstorenew.three_spinners", "379"}
		};

		
		private static int userID = -1;
		public static int UserID { get { return userID; } }
		
		private static int userCoins = 0;
		public static int UserCoins { get { return userCoins; } }

		private static int spentCoins = 0;
		public static int SpentCoins { get { return spentCoins; } }

		public static List<string> listBooks = new List<string>();
		public static List<string> listBooksWithNewID = new List<string>();

		public static void LoadCoinsBooks()
		{
			BookStorePrefs.Instance.DeleteKey("SyncWithOldBookstore");
			BookStorePrefs.Instance.DeleteKey("SyncWithOldBookDescr");

			loadData();
			if (booksManager.CurrentBooks != null)
			{
				foreach (BookDescr book in booksManager.CurrentBooks)
				{
					if (book.isFree || book.isPreOpen)
						listBooks.Add(book.productId);
				}
			}

			// Neither list is cleared first, so a second call appends the same IDs again.
			foreach (string book in listBooks)
			{
				if (booksDict.ContainsKey(book))
				{
					listBooksWithNewID.Add(booksDict[book]);
				}
			}
		}
		
		
		private static void loadData()
		{
			booksManager.Initialize();
		
			// With no stored "userIntId" this reads 0 and replaces the initial -1. The coin
			// counters keep their previous values when their keys are missing.
			userID = BookStorePrefs.Instance.GetInt("userIntId");
			
			if (BookStorePrefs.Instance.HasKey("userCoins")) 
			{
				userCoins = BookStorePrefs.Instance.GetInt("userCoins");
			}

			if (BookStorePrefs.Instance.HasKey("spent_coins"))
			{
				spentCoins = BookStorePrefs.Instance.GetInt("spent_coins");
			}
		}
	}
}
