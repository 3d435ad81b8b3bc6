/*
 * Finishes at once: Start runs the base start and then calls Complete.
 */
namespace BookPlayer.Actions
{
    public class TunnelAction : BaseAction
    {
        #region Methods

        public TunnelAction()
        {
        }

        #region Overrides

        public override void Start()
        {
            base.Start();

            Complete();
        }

        #endregion

        #endregion
    }
}
