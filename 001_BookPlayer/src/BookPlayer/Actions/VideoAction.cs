/*
 * Adds no behaviour of its own; everything comes from BaseAction.
 */
namespace BookPlayer.Actions
{
    public class VideoAction : BaseAction
    {
        #region Methods

        public VideoAction()
        {
        }

        #endregion
    }
}
