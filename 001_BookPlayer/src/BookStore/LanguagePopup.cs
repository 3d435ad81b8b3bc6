/*
 * Language picker that writes the chosen code to UserPreferences and, on each onLanguageChange,
 * highlights the entry that matches the current language.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace BookStore
{
    public class LanguagePopup : BasePopupM4
    {
        [Serializable]
        public class Language
        {
            public string code;
            public Image img;

            /// <summary>
            /// The entry whose code equals the current language turns blue, and every other entry
            /// turns gray.
            /// </summary>
            public void Check(string code)
            {
                if (this.code == code)
                    img.color = Color.blue;
                else
                    img.color = Color.gray;
            }
        }

        public Language[] languages;

        void Start()
        {
            // Highlights once at start, because the subscription only catches later changes.
            LanguageChange();
            UserPreferences.instance.onLanguageChange += LanguageChange;
        }

        void OnDestroy()
        {
            UserPreferences.instance.onLanguageChange -= LanguageChange;
        }

        public void SelectLanguage(string code)
        {
            UserPreferences.instance.Language = code;
        }

        void LanguageChange()
        {
            foreach (var l in languages)
            {
                l.Check(UserPreferences.instance.Language);
            }
        }
    }
}
