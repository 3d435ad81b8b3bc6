/*
 * Holds one ad entry read from a Hashtable. Its coins, bonus state, persisted click flag and
 * install check are all obtained through ADHelper.
 */
using UnityEngine;
using System;
using System.Collections;

namespace BookStore.AD {
	public class ADConfig {
		private const string imagePostfix = ".png";
		private const string retinaPostfix = "@2x";

		private bool installed = false;

		private string id;
		private string bannerType;
		private string imagePath;
		private string targetURL;
		private string description;
		private string buyText;
		private string bonusID;
		private string customURL;

		private bool forBuyingUser;
		private string language;

		private ADHelper helper;

		public ADConfig(ADHelper helper, string lang) {
			this.helper = helper;
			this.language = lang;
		}

		public ADConfig(ADHelper helper, Hashtable ht, string lang) {
			this.helper = helper;
			this.language = lang;
			SetHashtable(ht);
		}

		public string Id {
			get {
				return id;
			}
		}
      
		public string BannerType {
			get { return bannerType; }
		}

		public string ImagePath {
			get {
				if (ADHelper.IsRetina) {
					return string.Format("/{0}{1}{2}", imagePath, retinaPostfix, imagePostfix);
				}
				return string.Format("/{0}{1}", imagePath, imagePostfix);
			}
		}

		public string TargetURL {
			get { return targetURL; }
		}

		public string Description {
			get { return description; }
		}

		public string BuyText {
			get { return buyText; }
		}

		public string BonusID {
			get { return bonusID; }
		}

		public string CustomURL {
			get { return customURL; }
		}

		public bool ForBuyingUser {
			get { return forBuyingUser; }
		}

		public string Language {
			get { return language; }
		}

		/// <summary>
		/// Asks the helper on every read; nothing is cached.
		/// </summary>
		public int Coins {
			get {
				return helper.GetCoinsCount(bonusID);
			}
		}

		public bool IsLogin {
			get {
				return id == "login";
			}
		}

		public bool BonusAvailable {
			get { return helper.BonusAvailable(BonusID); }
		}

		public bool BonusUsed {
			get { return helper.BonusUsed(BonusID); }
		}

		/// <summary>
		/// Checked in order: logged-in login ad, clicked open-URL ad, installed app, and finally
		/// whether the bonus was already used.
		/// </summary>
		public bool Compleated {
			get {
				// If login and user already logined compleated is true
				if (IsLogin && helper.IsLogined) {
					return true;
				}
				// If type of link is openURL then check isClicked var
				if (IsOpenURLType && IsClicked) {
					return true;
				}

				// Otherwise type check if installed
				if (installed) {
					return true;
				}

				// Else check if user already receive gift for this action
				return helper.BonusUsed(BonusID);
			}
		}

		public bool IsOpenURLType {
			get {
				// An empty customURL marks an ad that only opens targetURL.
				return string.IsNullOrEmpty(customURL);
			}
		}

		public bool IsClicked {
			get {
				// Stored under "clicked_" plus the id, so configs that share an id share the flag.
				return helper.GetValue<bool>(string.Format("clicked_{0}", Id));
			}
			set {
				helper.SaveValue<bool>(string.Format("clicked_{0}", Id), value);
			}
		}

		public void SetHashtable(Hashtable ht) {
			id = ht.Get<string>("id", string.Empty);
			imagePath = ht.Get<string>("imagePath", string.Empty);
			description = ht.Get<string>("description", string.Empty);
			buyText = ht.Get<string>("buyText", string.Empty);
			bonusID = ht.Get<string>("bonusID", string.Empty);
			targetURL = ht.Get<string>("targetURL", string.Empty);
			customURL = ht.Get<string>("customURL", string.Empty);
			bannerType = ht.Get<string>("bannerType", string.Empty);
			forBuyingUser = ht.Get<bool>("forBuyingUser", false);

			// Must run last, because it reads the id and customURL set above.
			CheckInstaled();
		}

		public void UseBonus(Action<bool, ADConfig> onComplete) {
			helper.BonusUse(bonusID, res => {
				if (onComplete != null) {
					onComplete(res, this);
				}
			});
		}

		/// <summary>
		/// Only app-link ads are checked. The result stays cached in installed until the next
		/// SetHashtable or CheckInstaled call.
		/// </summary>
		public void CheckInstaled() {
			if (IsLogin || IsOpenURLType) {
				return;
			}

			installed = NativeHelper.CheckCustomURL(customURL);
		}
	}
}
