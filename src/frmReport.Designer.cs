using System.Drawing;
using System.Windows.Forms;
using FastReport.Preview;

namespace RelatorioFastReport
{
    partial class frmReport
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReport));
            this.frpViewer = new PreviewControl();
            this.SuspendLayout();
            // 
            // frpViewer
            // 
            this.frpViewer.BackColor = SystemColors.AppWorkspace;
            this.frpViewer.Buttons = ((FastReport.PreviewButtons)((((FastReport.PreviewButtons.Print | FastReport.PreviewButtons.Save) 
            | FastReport.PreviewButtons.Zoom) 
            | FastReport.PreviewButtons.Navigator) 
            | FastReport.PreviewButtons.Close));
            this.frpViewer.Clouds = FastReport.PreviewClouds.None;
            this.frpViewer.Dock = DockStyle.Fill;
            this.frpViewer.Exports = FastReport.PreviewExports.Pdf;
            this.frpViewer.Font = new Font("Tahoma", 8F);
            this.frpViewer.Location = new Point(0, 0);
            this.frpViewer.Name = "frpViewer";
            this.frpViewer.PageOffset = new Point(10, 10);
            this.frpViewer.RightToLeft = RightToLeft.No;
            this.frpViewer.SaveInitialDirectory = null;
            this.frpViewer.Size = new Size(809, 485);
            this.frpViewer.TabIndex = 0;
            this.frpViewer.UIStyle = FastReport.Utils.UIStyle.VisualStudio2010;
            // 
            // frmReport
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(809, 485);
            this.Controls.Add(this.frpViewer);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmReport";
            this.Text = "Visualização...";
            this.WindowState = FormWindowState.Maximized;
            this.KeyDown += new KeyEventHandler(this.frmReport_KeyDown);
            this.ResumeLayout(false);

        }

        #endregion

        private PreviewControl frpViewer;
    }
}
