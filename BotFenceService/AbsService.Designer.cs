using System.ComponentModel;
using System.ServiceProcess;
namespace BotFenceService
{
    public partial class AbsService : ServiceBase, IWCFServiceAbs
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
