/*
 * Builds a mailto link to the contact address, with a localized subject and a body listing user
 * id, app name, app version and operating system information, and opens it with the system
 * handler. MailMessage percent-encodes the subject and body as they are set and formats the link
 * on request.
 */
using System;
using UnityEngine;
using I2.Loc;

public class Mail : MonoBehaviour {

    public static void OpenContactUs() {
        var email = new MailMessage();
        email.SetEmail("info@alsanix.com");
        email.SetSubject(LocalizationManager.GetTermTranslation("email_contact_us_subject"));
        // Gives three lines: "label: user id", "label: app name" and "label: version (OS info)",
        // each ending in a newline.
        email.SetBody(string.Format("{0}: {1}\n{2}: {3}\n{4}: {5} ({6})\n",
            LocalizationManager.GetTermTranslation("email_contact_us_body_user_id"),
            BookStore.UserPreferences.instance.UserID,
            LocalizationManager.GetTermTranslation("email_contact_us_body_app_name"),
            LocalizationManager.GetTermTranslation("app_name"),
            LocalizationManager.GetTermTranslation("email_contact_us_body_app_version"),
            Application.version, BookStore.UserPreferences.instance.OperationSystemInfo));

        Application.OpenURL(email.GetMailRequest());
    }
}


public class MailMessage {
    private string _email;
    private string _subject;
    private string _body;

    public MailMessage() {
        _email = string.Empty;
        _subject = string.Empty;
        _body = string.Empty;
    }

    /// <summary>
    /// Stored as given, without escaping, unlike subject and body.
    /// </summary>
    public void SetEmail(string email) {
        _email = email;
    }

    public void SetSubject(string subject) {
        // EscapeDataString percent-encodes spaces and newlines, as %20 and %0A, keeping them
        // inside the query value.
        _subject = Uri.EscapeDataString(subject);
    }

    public void SetBody(string body) {
        _body = Uri.EscapeDataString(body);
    }

    public string GetMailRequest() {
        return string.Format("mailto:{0}?subject={1}&body={2}", _email, _subject, _body);
    }

    /// <summary>
    /// Returns the same mailto link as GetMailRequest.
    /// </summary>
    public override string ToString() {
        return string.Format("mailto:{0}?subject={1}&body={2}", _email, _subject, _body);
    }
}
