/*
 * Provides animated modal windows and the static entry points that fill them with localized text.
 * WindowBase shows and hides a window by tweening a fade screen and its content, turning the
 * current EventSystem off while an animation runs and tracking a static windowIsActive flag.
 * WindowAlert adds labels plus OK and cancel actions, and runs one of those actions when the
 * window is hidden without a button. WindowsController holds scene references to the alert windows
 * and popups, reached through its static instance. It also maps raw error strings to localization
 * terms through ErrorTerm prefixes before showing them.
 */
using System;

namespace BookStore.EVMETOR {
    /// <summary>
    /// Alert window whose OK and cancel actions are stored by Show and consumed once, by a button
    /// click or by Hide.
    /// </summary>
    public class WindowAlert : WindowBase {
        public UnityEngine.UI.Text lblOk, lblCancel, lblTitle, lblWindowTitle;
        protected Action actionOk = null;
        protected Action actionCancel = null;

        public static WindowAlert instance;
        /// <summary>
        /// Set by every Show and cleared on OK, cancel and Hide; BtnOkClick uses it to see whether
        /// its action reopened the window.
        /// </summary>
        public bool isOpen = false;


        void Awake() {
            instance = this;
        }

        /// <summary>
        /// Sets the extra window-title label, then delegates to the six-argument overload.
        /// </summary>
        public virtual void Show(string okText, string cancelText, string titleText, string titleWindowText, Action actionOk = null, Action actionCancel = null, Action onComplete = null) {
            if (lblWindowTitle != null)
                lblWindowTitle.text = string.IsNullOrEmpty(titleWindowText) ? string.Empty : titleWindowText;
            Show(okText, cancelText, titleText, actionOk, actionCancel, onComplete);
            isOpen = true;
        }
        /// <summary>
        /// Null or empty texts blank their labels instead of keeping text from a previous showing.
        /// </summary>
        public virtual void Show(string okText, string cancelText, string titleText, Action actionOk = null, Action actionCancel = null, Action onComplete = null) {
            base.Show(onComplete);
            isOpen = true;
            if (lblOk != null)
                lblOk.text = string.IsNullOrEmpty(okText) ? string.Empty : okText;
            if (lblCancel != null)
                lblCancel.text = string.IsNullOrEmpty(cancelText) ? string.Empty : cancelText;
            if (lblTitle != null)
                lblTitle.text = string.IsNullOrEmpty(titleText) ? string.Empty : titleText;

            this.actionOk = actionOk;
            this.actionCancel = actionCancel;
        }
        /// <summary>
        /// Leaves the labels untouched and stores onClose, which HideEnd runs after the hide
        /// animation.
        /// </summary>
        public virtual void Show(Action actionOk = null, Action actionCancel = null, Action onClose = null) {
            base.Show(null);
            this.onClose = onClose;
            this.actionOk = actionOk;
            this.actionCancel = actionCancel;
            isOpen = true;
        }

        /// <summary>
        /// Both actions and isOpen are cleared before the OK action runs, so Hide does not run them
        /// again, and an OK action that reopens this window sets isOpen and keeps it visible.
        /// </summary>
        public virtual void BtnOkClick() {
            Action ok = actionOk;
            actionOk = null;
            actionCancel = null;
            isOpen = false;
            if (ok != null)
                ok();
            if (!isOpen)
                Hide();
        }
        /// <summary>
        /// Actions are cleared before Hide, so the overridden Hide neither calls cancel a second
        /// time nor falls back to OK.
        /// </summary>
        public virtual void BtnCancelClick() {
            if (actionCancel != null)
                actionCancel();
            actionOk = null;
            actionCancel = null;
            Hide();
        }

        /// <summary>
        /// Dropping the actions on deactivation stops a later Hide from running callbacks from an
        /// earlier showing.
        /// </summary>
        protected override void OnDisable() {
            base.OnDisable();
            actionOk = null;
            actionCancel = null;
        }

        /// <summary>
        /// Closing without a button runs the cancel action if one is set, otherwise the OK action,
        /// each at most once.
        /// </summary>
        public override void Hide() {
            if (actionCancel != null) {
                actionCancel();
                actionCancel = null;
            } else if (actionOk != null) {
                actionOk();
                actionOk = null;
            }
            isOpen = false;
            base.Hide();
        }
    }

    /// <summary>
    /// Base for popup windows; content and fadeScreen must be assigned, as both are tweened on
    /// every show and hide.
    /// </summary>
    public class WindowBase : UnityEngine.MonoBehaviour {
        public UnityEngine.CanvasGroup fadeScreen;
        public UnityEngine.CanvasGroup content;
        public Action onClose = null;
        /// <summary>
        /// Shared by all windows: set on Show and cleared in HideEnd, so closing any window clears
        /// it even if another is still open.
        /// </summary>
        public static bool windowIsActive = false;

        public float animationTime = 0.5f;
        /// <summary>
        /// Selects the animation: slide up from below, pure fade, or otherwise scale-and-fade.
        /// </summary>
        public ShowType showType;
        public enum ShowType { ScaleAndFade, MoveBottom, Fade };

        /// <summary>
        /// Start and end point of the MoveBottom slide, 2048 units below the resting position.
        /// </summary>
        readonly UnityEngine.Vector3 hidePosition = new UnityEngine.Vector3(0, -2048);
        readonly UnityEngine.Vector3 showPosition = UnityEngine.Vector3.zero;
        readonly UnityEngine.Vector3 scalefrom = UnityEngine.Vector3.zero;
        UnityEngine.EventSystems.EventSystem eventSystem;

        public virtual void Show() {
            Show(null);
        }
        /// <summary>
        /// Input is off from the start until the content animation completes, which is also when
        /// onComplete runs.
        /// </summary>
        public virtual void Show(Action onComplete) {
            windowIsActive = true;
            EnableEventSystem(false);
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            // Moves the window last among its siblings so it draws above them.
            transform.SetAsLastSibling();
            // Stops popup tweens still running on content, so showing during a hide animation
            // cancels that hide and its HideEnd.
            Tween.Stop(content, "popup");
            // The fade screen rises from its current alpha, so an interrupted hide turns back
            // toward 1 without a jump.
            Tween.Value(.3f, 0).From(fadeScreen.alpha).To(1).OnUpdate((f) => { fadeScreen.alpha = f; }).Target(content).Tags("popup").Start();

            if (showType == ShowType.MoveBottom) {
                content.transform.localPosition = hidePosition;
                Tween.Move(content, animationTime, .1f).To(showPosition).OnComplete(() => { EnableEventSystem(true); if (onComplete != null) onComplete(); }).Tags("popup").Start();

            } else if (showType == ShowType.Fade) {
                content.alpha = 0;
                content.transform.localPosition = showPosition;
                Tween.Value(animationTime, .1f).From(content.alpha).To(1).OnUpdate((f) => { content.alpha = f; }).OnComplete(() => { EnableEventSystem(true); if (onComplete != null) onComplete(); }).Target(content).Tags("popup").Start();
            } else {
                // In scale-and-fade mode the alpha tween has no completion; input returns and
                // onComplete runs when the scale tween, eased with easeOutBack, ends.
                content.alpha = 0;
                content.transform.localScale = scalefrom;
                content.transform.localPosition = showPosition;
                Tween.Value(animationTime, .1f).From(content.alpha).To(1).OnUpdate((f) => { content.alpha = f; }).Target(content).Tags("popup").Start();
                Tween.Scale(content, animationTime, .1f).From(scalefrom).To(UnityEngine.Vector3.one).OnComplete(() => { EnableEventSystem(true); if (onComplete != null) onComplete(); }).Target(content).Ease(Tween.EaseType.easeOutBack).Tags("popup").Start();
            }
        }

        public virtual void Hide() {
            Hide(null);
        }
        /// <summary>
        /// Does nothing for an inactive window, so neither onComplete nor HideEnd runs twice.
        /// </summary>
        public virtual void Hide(Action onComplete) {
            if (!gameObject.activeSelf)
                return;

            EnableEventSystem(false);

            Tween.Stop(content, "popup");
            // Completion is tied to the fade screen tween: onComplete runs first, then HideEnd
            // deactivates the window and runs onClose.
            Tween.Value(animationTime, .1f).From(fadeScreen.alpha).To(0).OnUpdate((f) => { fadeScreen.alpha = f; }).OnComplete(() => { if (onComplete != null) onComplete(); HideEnd(); }).Target(content).Tags("popup").Start();

            if (showType == ShowType.MoveBottom) {
                Tween.Move(content, animationTime, 0).To(hidePosition).Tags("popup").Start();
            } else if (showType == ShowType.Fade) {
                Tween.Value(animationTime, .1f).From(content.alpha).To(0).OnUpdate((f) => { content.alpha = f; }).OnComplete(() => { }).Target(content).Tags("popup").Start();
            } else {
                Tween.Value(animationTime, .1f).From(content.alpha).To(0).OnUpdate((f) => { content.alpha = f; }).Target(content).Tags("popup").Start();
                Tween.Scale(content, animationTime, .1f).To(scalefrom).OnComplete(() => { }).Target(content).Tags("popup").Start();
            }
        }

        /// <summary>
        /// Looks up EventSystem.current once and caches it; OnDisable clears the cache so the next
        /// call looks it up again.
        /// </summary>
        protected virtual void EnableEventSystem(bool isEnable) {
            if (eventSystem == null)
                eventSystem = UnityEngine.EventSystems.EventSystem.current;
            if (eventSystem != null)
                eventSystem.enabled = isEnable;
        }

        protected virtual void OnDisable() {
            if (eventSystem != null)
                eventSystem = null;
        }

        /// <summary>
        /// Clears onClose and deactivates before calling it, so a window reopened inside onClose
        /// stays open with the onClose it sets.
        /// </summary>
        protected virtual void HideEnd() {
            Action close = onClose;
            onClose = null;
            EnableEventSystem(true);
            gameObject.SetActive(false);
            windowIsActive = false;
            if (close != null)
                close();
        }
    }

    /// <summary>
    /// Scene-level holder of shared popups; the static helpers go through instance, so they need
    /// the controller awake and not yet destroyed.
    /// </summary>
    public class WindowsController : UnityEngine.MonoBehaviour {
        public static WindowsController instance;

        public WindowAlert settingsSaveChanges;

        public WindowAlert connetionError;
        public WindowAlert coinsAward;
        public WindowAlert coinsAwardFirst;
        public WindowAlert booksAward;
        public WindowAlert alertMeassage;
        public WindowAlert alertMeassageLogin;

        public ParentGate parentGate;
        public Loading loading;

        public BuyBookPopupM4 buyBookWindow;
        public LanguagePopup languagesPopup;
        public BuyCoinsPopup buyCoinsPopup;
        public RatePopup ratePopup;

        public ErrorTerm[] errorTerms;

        void Awake() {
            instance = this;
        }

        /// <summary>
        /// Maps a server error text to a localization term by prefix; findText and term are
        /// serialized fields set in the inspector.
        /// </summary>
        [Serializable] public class ErrorTerm {
            public string findText;
            public string term;

            /// <summary>
            /// Lowercases, trims and turns underscores into spaces before comparing, and tries
            /// findText both as written and with underscores as spaces. Example: text "
            /// Book_Not_Found " becomes "book not found", which matches findText "book_not_found"
            /// through the second form and yields "error_" plus term. Null or empty text yields the
            /// empty string.
            /// </summary>
            public string GetTerm(string text) {
                if (!string.IsNullOrEmpty(text)) {
                    string f = text.ToLower().Trim().Replace("_", " ");
                    if (f.StartsWith(findText.ToLower().Trim()) || f.StartsWith(findText.Replace("_", " ").ToLower().Trim()))
                        return "error_" + term;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The first matching entry in array order wins; with no match the raw text is returned
        /// untranslated.
        /// </summary>
        public string TranslateError(string text) {
            foreach (ErrorTerm e in errorTerms) {
                string f = e.GetTerm(text);
                if (f != string.Empty) return I2.Loc.LocalizationManager.GetTermTranslation(f);
            }
            return text;
        }

        /// <summary>
        /// The coin count is shown as the title and actionDone is the OK action. Since no cancel
        /// action is given, Hide also runs it when the window closes another way.
        /// </summary>
        public static void ShowCoinsAward(int coins, Action actionDone = null) {
            instance.coinsAward.Show(I2.Loc.LocalizationManager.GetTermTranslation("alert_reward_title_btn_good"), null, coins.ToString(), actionDone);
        }

        public static void ShowCoinsAwardFirst(int coins, Action actionDone = null) {
            instance.coinsAwardFirst.Show(I2.Loc.LocalizationManager.GetTermTranslation("alert_reward_first_title_btn_good"), null, coins.ToString(), actionDone);
        }

        public static void ShowBooksAward(Action actionDone = null) {
            instance.booksAward.Show(I2.Loc.LocalizationManager.GetTermTranslation("alert_reward_books_title_btn_good"), null, null, actionDone);
        }

        public static void ShowParenGate(Action<bool> result) {
            instance.parentGate.Show(result);
        }

        /// <summary>
        /// The popup's title term fills the alert's title label and its text term fills the
        /// window-title label; no cancel text is shown.
        /// </summary>
        public static void ShowConnectionError(Action actionOK = null, Action actionCancel = null) {
            instance.connetionError.Show(I2.Loc.LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_btn"), null, I2.Loc.LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_title"), I2.Loc.LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_text"), actionOK, actionCancel, null);
        }

        /// <summary>
        /// messageText goes into the window-title label, under the generic error title.
        /// </summary>
        public static void ShowConnectionError2(string doneText, string messageText, Action actionDone = null) {
            string title = I2.Loc.LocalizationManager.GetTermTranslation("error_error_text");
            instance.connetionError.Show(doneText, null, title, messageText, actionDone, null, null);
        }

        /// <summary>
        /// findError is passed through TranslateError, so an unmatched server message is shown as
        /// it came.
        /// </summary>
        public static void ShowConnectionErrorWithFindText(Action actionOK, Action actionCancel, string findError, string okTerm = "error_no_internet_connection_popup_btn") {
            instance.connetionError.Show(I2.Loc.LocalizationManager.GetTermTranslation(okTerm), null, I2.Loc.LocalizationManager.GetTermTranslation("error_error_text"), instance.TranslateError(findError), actionOK, actionCancel, null);
        }

        /// <summary>
        /// Clears the static reference so the static helpers no longer reach a destroyed
        /// controller.
        /// </summary>
        void OnDestroy() {
            instance = null;
        }
    }

}
