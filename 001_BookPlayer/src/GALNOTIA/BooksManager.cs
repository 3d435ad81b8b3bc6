/*
 * Loads the book catalogue from a cached, encrypted books.xml and turns the entries of one
 * platform section into BookDescr objects. It then sets their isFree flags from purchases recorded
 * by older store versions. Initialize must run before the query methods, since they read
 * currentBooks. It takes the decryption key from BookStorePrefs and retries with the built-in key
 * when the result isn't valid XML. It then runs two sync steps, each guarded by a BookStorePrefs
 * flag that it sets and saves once the step is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;

namespace GALNOTIA
{
	public class BooksManager
	{
		/// <summary>
		/// Element name of the platform section under &lt;books&gt; whose entries are read; other
		/// sections are ignored.
		/// </summary>
		private const string CURENT_PLATFORM_ID = "ru_andr_m4";

		private const string FILE_NAME = "books.xml";

		private List<BookDescr> currentBooks;
		public List<BookDescr> CurrentBooks {
			get { return currentBooks; }
		}

		public void Initialize()
		{
			currentBooks = new List<BookDescr>();

			// Built-in key, replaced by the "CryptoKey" preference when present and restored after
			// a parse failure.
			string key = "CRYPTO_KEY_HERE_";
			if (BookStorePrefs.Instance.HasKey("CryptoKey"))
			{
				key = BookStorePrefs.Instance.GetString("CryptoKey");
			}
			bool isXMLGot = false;
			int iter = 0;
			while (!isXMLGot)
			{
				iter++;
				// At most ten attempts; if all of them fail to parse, the loop ends with
				// currentBooks empty and both sync steps still run.
				if (iter > 10)
					break;

				isXMLGot = true;
				string path = Path.Combine(GetCachesDirectory(), FILE_NAME);

				// A missing file returns with an empty list and skips both sync steps.
				if (!File.Exists(path))
				{
					NDebug.Log("book xml not found");
					return;
				}

				StreamReader reader = new StreamReader(path);
				string s = reader.ReadToEnd();
				reader.Close();


				try
				{
					Cryptography cr = new Cryptography();
					cr.SetKey(key);
					// A decryption error is only logged; s then keeps the text as read from the
					// file, and that text goes to the XML parse.
					s = cr.DecryptStringData(s);
				}
				catch (Exception ex)
				{
					NDebug.Log("Error crypt: " + ex.StackTrace + " / " + ex.ToString() + " / " + ex.Message);
				}

				try
				{
					NDebug.Log("***** TEXT ");
					// Logs the text in pieces of up to 1024 characters: 2500 characters give
					// pieces of 1024, 1024 and 452. It then logs the text whole.
					int start = 0;
					int count = 1024;
					while (start < s.Length)
					{
                        NDebug.Log(s.Substring(start, Math.Min(count, s.Length - start)));
						start += count;
					}
					NDebug.Log(s);
                    XmlDocument xml = new XmlDocument();
					xml.LoadXml(s);

					// Only an XmlException leads to a retry. Other errors, such as a missing
					// <books> element or a non-numeric index, propagate out of Initialize.
					currentBooks = getBooksDescrFromXml(xml, CURENT_PLATFORM_ID);
				}
				catch (XmlException ex)
				{
					// After a failure with the stored key, the next attempt uses the built-in one;
					// further failures repeat that same attempt until the limit.
					key = "CRYPTO_KEY_HERE_";
					NDebug.Log("Error parsing xml: " + ex.StackTrace + " / " + ex.ToString() + " / " + ex.Message);
					isXMLGot = false;
					continue;
				}				
			}

			// this function synchronizes BookDescr list with books, bought in old bookstore
			SyncWithOldBookstore();

			// this function synchronizes BookDesc list with old version, stored in resources
			SyncWithOldBookDescr();
		}

		/// <summary>
		/// On iPhone the catalogue comes from the temporary cache folder, on every other platform
		/// from persistent data.
		/// </summary>
		private string GetCachesDirectory() {
			return (Application.platform == RuntimePlatform.IPhonePlayer) ? Application.temporaryCachePath : Application.persistentDataPath;
		}

		/// <summary>
		/// Lists the product IDs of books that are neither free nor coming soon, in catalogue
		/// order.
		/// </summary>
		public List<string> getBooksID()
		{
			List<string> ret = new List<string>();

			for (int i = 0; i < currentBooks.Count; i++)
			{
				if (!currentBooks[i].isComingSoon && !currentBooks[i].isFree)
					ret.Add(currentBooks[i].productId);
			}

			return ret;
		}

		/// <summary>
		/// Never returns null; before Initialize it returns an empty list.
		/// </summary>
		public List<BookDescr> GetEnabledBooks()
		{
			List<BookDescr> ret = null;
			if (currentBooks != null)
			{
				ret = currentBooks.FindAll(book => book.enable == true);
			}

			if (ret == null)
			{
				ret = new List<BookDescr>();
			}
			return ret;
		}

		/// <summary>
		/// Joins the names of free books with ';': free books A and C at indices 0 and 2 give
		/// "A;C".
		/// </summary>
		public string getOpenBooksName()
		{
			string ret = string.Empty;

			for (int i = 0; i < currentBooks.Count; i++)
				if (currentBooks[i].isFree)
					ret += (i == 0 ? string.Empty : ";") + currentBooks[i].name;

			return ret;
		}

		/// <summary>
		/// True when the value stored under either ID is "full"; a missing key reads as an empty
		/// string.
		/// </summary>
		private bool IsFull(string id1, string id2)
		{
			return BookStorePrefs.Instance.GetString(id1) == "full"
				|| BookStorePrefs.Instance.GetString(id2) == "full";
		}

		private void SyncWithOldBookstore()
		{
			if (!BookStorePrefs.Instance.HasKey("SyncWithOldBookstore"))
			{
				Dictionary<string, BookDescr> bookDict = new Dictionary<string, BookDescr>();
				// Add throws if two catalogue entries share a productId.
				foreach (var book in currentBooks)
					bookDict.Add(book.productId, book);

				// The three arrays are parallel: index i pairs an old ID and its store ID with the
				// current productId that is marked free.
				string[] oldID, officialID, ourID;
				oldID = new string[] {"com.dorvitia.bookstore.threebears", "com.dorvitia.bookstore.sevengoats",
									"com.dorvitia.bookstore.spinners", "com.dorvitia.bookstore.turnip",
									"com.dorvitia.bookstore.princess", "com.dorvitia.bookstore.threepigs"};

				officialID = new string[] {"com.dorvitia.bookstorenew.three_bears", "com.dorvitia.bookstorenew.seven_goats",
												"com.dorvitia.bookstorenew.three_spinners", "com.dorvitia.bookstorenew.the_turnip",
												"com.dorvitia.bookstorenew.the_princess", "com.dorvitia.bookstorenew.three_pigs"};

				ourID = new string[] {"com.dorvitia.bookstorenew.three_bears", "com.dorvitia.bookstorenew.seven_goats",
												"com.dorvitia.bookstorenew.three_spinners", "com.dorvitia.bookstorenew.the_turnip",
												"com.dorvitia.bookstorenew.the_princess", "com.dorvitia.bookstorenew.three_pigs"};

				for (int i = 0; i < oldID.Length; i++)
				{
					if (IsFull(oldID[i], officialID[i]) && bookDict.ContainsKey(ourID[i]))
						bookDict[ourID[i]].isFree = true;
				}

				// user could have book bought in purchase ui
				if (BookStorePrefs.Instance.HasKey("userBooks"))
				{
					// The preference is a ';'-separated list of old IDs. Empty pieces are dropped,
					// and IDs with no catalogue match are ignored.
					string userBooks = BookStorePrefs.Instance.GetString("userBooks");
					string[] userBooksID = userBooks.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < userBooksID.Length; i++)
					{
						if (userBooksID[i] == "com.dorvitia.bookstore.threebears" && bookDict.ContainsKey("com.dorvitia.bookstorenew.three_bears"))
							bookDict["com.dorvitia.bookstorenew.three_bears"].isFree = true;
						else if (userBooksID[i] == "com.dorvitia.bookstore.sevengoats" && bookDict.ContainsKey("com.dorvitia.bookstorenew.seven_goats"))
							bookDict["com.dorvitia.bookstorenew.seven_goats"].isFree = true;
						else if (userBooksID[i] == "com.dorvitia.bookstore.spinners" && bookDict.ContainsKey("com.dorvitia.bookstorenew.three_spinners"))
							bookDict["com.dorvitia.bookstorenew.three_spinners"].isFree = true;
						else if (userBooksID[i] == "com.dorvitia.bookstore.turnip" && bookDict.ContainsKey("com.dorvitia.bookstorenew.the_turnip"))
							bookDict["com.dorvitia.bookstorenew.the_turnip"].isFree = true;
						else if (userBooksID[i] == "com.dorvitia.bookstore.princess" && bookDict.ContainsKey("com.dorvitia.bookstorenew.the_princess"))
							bookDict["com.dorvitia.bookstorenew.the_princess"].isFree = true;
						else if (userBooksID[i] == "com.dorvitia.bookstore.threepigs" && bookDict.ContainsKey("com.dorvitia.bookstorenew.three_pigs"))
							bookDict["com.dorvitia.bookstorenew.three_pigs"].isFree = true;
					}

				}

				for (int i = 0; i < currentBooks.Count; i++)
				{
					currentBooks[i] = bookDict[currentBooks[i].productId];
				}

				// Setting and saving the flag makes later Initialize calls skip this step until
				// the flag is deleted.
				BookStorePrefs.Instance.SetString("SyncWithOldBookstore", "synchronized");
				BookStorePrefs.Instance.Save();
			}
		}

		private void SyncWithOldBookDescr()
		{
			// Runs only on iPhone and only until its flag is set. If the old file is missing, the
			// method returns before setting the flag, so the check repeats on the next Initialize.
			if (Application.platform != RuntimePlatform.IPhonePlayer
				|| BookStorePrefs.Instance.HasKey("SyncWithOldBookDescr"))
				return;

			string path = Path.Combine(Application.persistentDataPath, FILE_NAME);
			if (!File.Exists(path))
				return;

			StreamReader reader = new StreamReader(path);
			string s = reader.ReadToEnd();
			reader.Close();
			XmlDocument xml = new XmlDocument();
			// This copy is parsed as plain XML without decryption, and a parse error here
			// propagates out of Initialize.
			xml.LoadXml(s);

			var oldBooksList = getBooksDescrFromXml(xml, CURENT_PLATFORM_ID);

			foreach (var book in oldBooksList)
			{
				foreach (var book1 in currentBooks)
				{
					if (book1.productId == book.productId)
					{
						// A book stays free if it was free in either list; only the first current
						// book with a matching productId is updated.
						book1.isFree |= book.isFree;
						break;
					}
				}
			}

			// Deletes the "ru" folder under persistent data, with everything in it, before marking
			// the step done.
			string dirPath = Path.Combine(Application.persistentDataPath, "ru");
			if (Directory.Exists(dirPath))
				Directory.Delete(dirPath, true);

			BookStorePrefs.Instance.SetString("SyncWithOldBookDescr", "synchronized");
			BookStorePrefs.Instance.Save();
		}

		/// <summary>
		/// Walks &lt;books&gt;, then each child whose element name equals currentPlatformID,
		/// reading each of its children as one book and each grandchild as a field. Unknown field
		/// names are skipped, and a flag is true only for the exact text "True". usdCost parses
		/// with the invariant culture, so "1.99" reads as 1.99 in every locale.
		/// </summary>
		private List<BookDescr> getBooksDescrFromXml(XmlDocument xmlDoc, string currentPlatformID)
		{
			List<BookDescr> listBooks = new List<BookDescr>();

			XmlNode rootNode = xmlDoc.GetElementsByTagName("books").Item(0);
			XmlNodeList platformNodes = rootNode.ChildNodes;

			foreach (XmlNode platformNode in platformNodes)
			{
				if (platformNode.Name == currentPlatformID)
				{
					foreach (XmlNode bookNode in platformNode.ChildNodes)
					{
						BookDescr descr = new BookDescr();
						foreach (XmlNode attrNode in bookNode.ChildNodes)
						{
							if (attrNode.Name == "name")
							{
								descr.name = attrNode.InnerText;
							}
							else if (attrNode.Name == "index")
							{
								descr.index = Convert.ToInt32(attrNode.InnerText);
							}
							else if (attrNode.Name == "sceneName")
							{
								descr.sceneName = attrNode.InnerText;
							}
							else if (attrNode.Name == "xmlName")
							{
								descr.xmlName = attrNode.InnerText;
							}
							else if (attrNode.Name == "productId")
							{
								descr.productId = attrNode.InnerText;
							}
							else if (attrNode.Name == "coinsCost")
							{
								descr.coinsCost = Convert.ToInt32(attrNode.InnerText);
							}
							else if (attrNode.Name == "usdCost")
							{
								descr.usdCost = Single.Parse(attrNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
							}
							else if (attrNode.Name == "isFree")
							{
								descr.isFree = attrNode.InnerText == "True";
							}
							else if (attrNode.Name == "isPreOpen")
							{
								descr.isPreOpen = attrNode.InnerText == "True";
							}
							else if (attrNode.Name == "isDownloaded")
							{
								descr.isDownloaded = attrNode.InnerText == "True";
							}
							else if (attrNode.Name == "isComingSoon")
							{
								descr.isComingSoon = attrNode.InnerText == "True";
							}
							else if (attrNode.Name == "enable")
							{
								descr.enable = attrNode.InnerText == "True";
							}
						}

						listBooks.Add(descr);
					}
				}
			}

			return listBooks;
		}
	}
}
