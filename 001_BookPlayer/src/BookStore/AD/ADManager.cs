/*
 * Downloads the ad configuration plist, builds ADConfig entries for a fixed list of languages, and
 * answers which ad to show and which ad rewards to claim. Awake creates the helper and loader and
 * publishes the static instance, and Start triggers the first load. The loaded flag turns true
 * only after a non-empty table is parsed, so after a failed or empty download a later LoadPList
 * call retries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using BookStore;

namespace BookStore.AD
{

    public class ADManager : MonoBehaviour
    {

        const string PLIST_URL = "/AdConfig_android.plist";
        /// <summary>
        /// Read only in Awake to build the loader; later changes to this field do not reach it.
        /// </summary>
        public string SERVER = "https://storage.zenrelio.com/adv/m4_ru";

        public ADHelper adHelper;
        public ADLoader adLoader;

        string[] LANGS = new string[]{
            "ru","en","fr","de","ko"
        };

        bool loaded;

        public bool Loaded { get { return loaded; } }

        List<ADConfig> listAds = new List<ADConfig>();

        public static ADManager instance;

        void Awake()
        {
            adHelper = new ADHelper();
            adLoader = new ADLoader(SERVER);
            instance = this;
        }

        void Start()
        {
            loaded = false;
            LoadPList(false);
        }

        /// <summary>
        /// force clears the loaded flag, so a new download can replace the current list. Without
        /// force, calls after a successful load do nothing.
        /// </summary>
        public void LoadPList(bool force = false)
        {
            if (force)
            {
                loaded = false;
            }
            if (this.loaded)
            {
                return;
            }

            adLoader.LoadData(PLIST_URL, data =>
            {
                if (data == null || data.Length==0)
                {
                    return;
                }
                Hashtable hashtable = null;
                try
                {
                    // A decode failure is logged and leaves hashtable null, which FillConfigs
                    // ignores.
                    hashtable = Plist.Decode(data) as Hashtable;
                }
                catch (System.Exception ex)
                {
                    NDebug.LogError("error load plist " + ex.ToString());
                }
                this.FillConfigs(hashtable);
            });
        }

        private void FillConfigs(Hashtable ht)
        {
            if (ht == null || ht.Count == 0)
            {
                return;
            }

            loaded = true;

            listAds.Clear();

            // Configs are added in LANGS order, which sets the search order in GetNextConfig; a
            // language absent from the plist adds nothing.
            foreach(var lang in LANGS)
            {
                ArrayList arrayList = ht.Get<ArrayList>(lang, new ArrayList());
                foreach (Hashtable hashtable in arrayList)
                {
                    listAds.Add(new ADConfig(adHelper, hashtable, lang));
                }
            }
        }

        public bool HasNextConfig(string bannerType)
        {
            ADConfig config = this.GetNextConfig(bannerType);
            if (config != null)
            {
                return true;
            }
            return false;
        }

        public ADConfig GetNextConfig(string bannerType)
        {
            if (this.listAds != null)
            {
                List<ADConfig> list;
                // Buying users see every config, with ForBuyingUser ones first: ordering by the
                // negated flag puts false, that is buying-user configs, ahead. Other users see
                // only configs not marked ForBuyingUser.
                if (adHelper.IsBuyingUser)
                {
                    list = (from o in this.listAds
                            orderby !o.ForBuyingUser
                            select o).ToList<ADConfig>();
                }
                else
                {
                    list = this.listAds.FindAll((ADConfig f) => !f.ForBuyingUser).ToList<ADConfig>();
                }
                if (list == null)
                {
                    return null;
                }
                foreach(ADConfig config in list)
                {
                    config.CheckInstaled();
                    // Returns the first config in list order that is not completed, has its bonus
                    // available and matches the user's language. It must also match bannerType,
                    // ignoring case and surrounding spaces.
                    if (!config.Compleated && config.BonusAvailable 
							&& config.Language == adHelper.Language 
							&& config.BannerType.ToLower().Trim() == bannerType.ToLower().Trim())
                    {
						return config;
                    }
                }
            }
            return null;
        }

        public void CheckReward(System.Action<bool, ADConfig> onComplete)
        {
            if (this.listAds != null)
            {
                List<ADConfig> listAdsLoaded = new List<ADConfig>();
                foreach (ADConfig ads in this.listAds)
                {
                    
                    // Only the first config for each BonusID is considered, so a bonus listed
                    // under several languages is claimed at most once per pass.
                    ADConfig cfgLoaded = listAdsLoaded.Find(f => f.BonusID == ads.BonusID);
                    if (cfgLoaded == null)
                    {
                        listAdsLoaded.Add(ads);
                        ads.CheckInstaled();
                        // A reward is claimed when the bonus is available, the ad is completed and
                        // the bonus is not yet used. onComplete may run once for each claimed
                        // config, or never.
                        if (ads.BonusAvailable && ads.Compleated && !ads.BonusUsed)
                        {
                            ads.UseBonus((bool res, ADConfig conf) =>
                            {
                                if (onComplete != null)
                                {
                                    onComplete(res, conf);
                                }
                            });
                        }
                    }
                }
            }
        }
    }
}
