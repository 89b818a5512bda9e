/*
 * Shows a learned code in a read-only, centred, topmost text box. The code is set at construction
 * and can be replaced later from any thread through SetCode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Drarotec
{
    /// <summary>
    /// Drarotec AsONE Helper - Result Dialog Box
    /// </summary>
    public class ResultDialog : Form
    {
        private IContainer components = null;
        private TextBox tbCode;

        public ResultDialog(string code)
            : base()
        {
            InitializeComponent();
            this.tbCode.Text = code;
        }

        public void SetCode(string code)
        {
            try
            {
                // Invoke runs the update on the form's UI thread. Any exception, such as one
                // raised when the form's handle no longer exists, is ignored.
                Invoke(new Action(() =>
                {
                    this.tbCode.Text = code;
                }));
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the text box and sizes the fixed, non-resizable dialog around it.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbCode = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // tbCode
            // 
            this.tbCode.BackColor = System.Drawing.SystemColors.Control;
            this.tbCode.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbCode.Location = new System.Drawing.Point(12, 12);
            this.tbCode.Multiline = true;
            this.tbCode.Name = "tbCode";
            this.tbCode.ReadOnly = true;
            this.tbCode.Size = new System.Drawing.Size(623, 103);
            this.tbCode.TabIndex = 0;
            this.tbCode.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // ResultDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(647, 127);
            this.Controls.Add(this.tbCode);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ResultDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AsONE Helper";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
