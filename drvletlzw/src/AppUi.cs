/*
 * Gives App its form, a drvletcore.BaseForm bound to SettingsConfig.Interface, with only scaling,
 * size and name set in InitializeComponent.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace drvlet
{
    public class AppUi : drvletcore.BaseForm
    {
        private IContainer components = null;          

        public AppUi(App a_app) : base(a_app, SettingsConfig.Interface)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // components starts as null, so the check keeps disposal from calling into a container
            // that was never made.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
               
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(265, 101);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "AppUi";
            this.Text = "AppUI";
            this.ResumeLayout(false);
        }
    }
}
