using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace drvlet
{
    /// <summary>
    /// The base form receives the app and SettingsConfig.Interface.
    /// </summary>
    public class AppUi : drvletcore.BaseForm
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AppUi(App a_app)
            : base(a_app, SettingsConfig.Interface)
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Nothing shown assigns components, so it can be null here and must be checked first.
            if (disposing && (components != null))
                components.Dispose();
            // Base disposal runs after this form's components are released.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// This method is required for Windows Forms designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // AppUi
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(265, 101);
            Margin = new Padding(3, 4, 3, 4);
            Name = "AppUi";
            Text = "AppUI";
            ResumeLayout(false);
        }
        #endregion
    }
}
