/*
 * A TransparentPanel subclass that adds only an empty component container, created in
 * InitializeComponent and disposed with the panel.
 */
using System.ComponentModel;
using Net.UI.View;

namespace Net.UI.Text
{
    public class BulletinBoard : TransparentPanel
    {
        private System.ComponentModel.IContainer components = null;

        public BulletinBoard()
        {
            this.InitializeComponent();
        }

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
            this.components = new System.ComponentModel.Container();
        }
    }
}
