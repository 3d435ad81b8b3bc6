/*
 * Fills a consent alert's texts from localization terms and opens the terms-of-use or
 * privacy-policy page. Each link opens in the browser when Misc.InternetAvailable reports a
 * connection, otherwise the matching in-scene view is activated instead.
 */
using BookStore.EVMETOR;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class PrivacyPolicyAlert : MonoBehaviour
{
    public Text user_permission_title;
    public Text user_permission_text;
    public Text user_permission_terms_link;
    public Text user_permission_privacy_link;
    public Text privacypolicy_permission_button;

    public GameObject termOfUseView;
    public GameObject privacyPolicyView;

    private void Start()
    {
        // Term keys match the field names; every Text field must be assigned in the Inspector
        // before Start runs, or this fails.
        user_permission_title.text = LocalizationManager.GetTermTranslation("user_permission_title");
        user_permission_text.text = LocalizationManager.GetTermTranslation("user_permission_text");
        user_permission_terms_link.text = LocalizationManager.GetTermTranslation("user_permission_terms_link");
        user_permission_privacy_link.text = LocalizationManager.GetTermTranslation("user_permission_privacy_link");
        privacypolicy_permission_button.text = LocalizationManager.GetTermTranslation("privacypolicy_permission_button");
    }

    public void OpenTermOfUse()
    {
        if (Misc.InternetAvailable())
        {
            Application.OpenURL("http://publisher.example/terms.html");
        }
        else
        {
            // With no connection, the in-scene view is shown rather than the external page.
            termOfUseView.SetActive(true);
        }
    }

    public void OpenPrivacyOfPolicy()
    {
        if (Misc.InternetAvailable())
        {
            Application.OpenURL("http://publisher.example/privacy.html");
        }
        else
        {
            privacyPolicyView.SetActive(true);
        }
    }
}
