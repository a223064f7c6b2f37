/*
 * View with no fade that does nothing except set the view manager's Terminate flag during its
 * post-entity update.
 */
namespace GalaxyReimagined.Views
{
    internal class QuitView : BaseView
    {
        public QuitView(ViewManager viewManager) : base(viewManager)
        {
        }

        protected override bool HasFade => false;

        protected override void DoInitialize()
        {
        }

        protected override void DoPostEntityUpdate()
        {
            ViewManager.Terminate = true;

            base.DoPostEntityUpdate();
        }
    }
}
