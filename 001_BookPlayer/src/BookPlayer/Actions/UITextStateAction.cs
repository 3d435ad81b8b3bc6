/*
 * Forwards the target's UITextComponent collapse, expand and animation-complete events as
 * "Collapsed", "Expanded" and "Complete" relations. Start subscribes and StopPlaying unsubscribes.
 */
using BookPlayer.Components;

namespace BookPlayer.Actions
{
    public class UITextStateAction : BaseAction
    {
        #region Methods

        public UITextStateAction()
        {
        }

        #region Overrides

        public override void Start()
        {
            if (targetNode != null)
            {
                // The target node must carry a UITextComponent.
                UITextComponent uiText = targetNode.GetComponent<UITextComponent>();
                // Handlers are attached before base.Start, so events raised while starting are
                // already forwarded.
                uiText.onCollapse += OnCollapse;
                uiText.onExpand += OnExpand;
                uiText.onCompleteAnimation += OnComplete;
            }

            base.Start();
        }

        public override void StopPlaying()
        {
            if (targetNode != null)
            {
                UITextComponent uiText = targetNode.GetComponent<UITextComponent>();
                uiText.onCollapse -= OnCollapse;
                uiText.onExpand -= OnExpand;
                uiText.onCompleteAnimation -= OnComplete;
            }

            base.StopPlaying();
        }

        #endregion

        #region Calls

        private void OnCollapse()
        {
            InvokeRelations("Collapsed");
        }

        private void OnExpand()
        {
            InvokeRelations("Expanded");
        }

        private void OnComplete()
        {
            InvokeRelations("Complete");
        }

        #endregion

        #endregion

    }
}
