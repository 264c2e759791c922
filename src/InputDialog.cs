/*
 * Shows a modal one-line text prompt and returns the button result together with the entered text.
 * QueryDialog builds a private instance, installs the title, message and optional validator, and
 * shows the dialog. It copies the text out before disposing the form. OK stays disabled until the
 * text is non-empty and passes the validator.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SecondLanguage;

namespace Chatter
{
    public class InputDialog : Form
    {
        private Button okButton;
        private Button cancelButton;
        private TextBox textMessage;
        private Label queryLabel;
        private System.ComponentModel.Container components = null;

        private Func<string, bool> validateCallback;
        
        public static DialogResult QueryDialog( string Message, string Title, Func<string, bool> ValidateCallback, out string Text)
        {
            InputDialog Dialog = new InputDialog();

            Dialog.Text = Title;
            Dialog.queryLabel.Text = Message;

            Dialog.validateCallback = ValidateCallback;

            DialogResult Result = Dialog.ShowDialog();

            // Read before Dispose, and assigned whatever the result, so on Cancel the caller gets
            // back whatever was typed.
            Text = Dialog.textMessage.Text;

            Dialog.Dispose();

            return Result;
        }
        private InputDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
              if(components != null) {
                components.Dispose();
              }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.textMessage = new System.Windows.Forms.TextBox();
            this.queryLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Enabled = false;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(8, 64);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(72, 24);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(160, 64);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(72, 24);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            // 
            // textMessage
            // 
            this.textMessage.Location = new System.Drawing.Point(8, 32);
            this.textMessage.Name = "textMessage";
            this.textMessage.Size = new System.Drawing.Size(224, 20);
            this.textMessage.TabIndex = 0;
            this.textMessage.TextChanged += new System.EventHandler(this.textMessage_TextChanged);
            // 
            // queryLabel
            // 
            this.queryLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.queryLabel.Location = new System.Drawing.Point(8, 8);
            this.queryLabel.Name = "queryLabel";
            this.queryLabel.Size = new System.Drawing.Size(224, 16);
            this.queryLabel.TabIndex = 3;
            this.queryLabel.Text = "-";
            // 
            // InputDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(240, 94);
            this.Controls.Add(this.queryLabel);
            this.Controls.Add(this.textMessage);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "-";
            this.Load += new System.EventHandler(this.InputDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void InputDialog_Load(object sender, EventArgs e)
        {
        }

        private void textMessage_TextChanged(object sender, EventArgs e)
        {
            // A null validator counts as accepting, so only empty text keeps OK disabled.
            okButton.Enabled = textMessage.Text.Length > 0 && (validateCallback == null || validateCallback(textMessage.Text));
        }
    }
}
