/*
 * Two small input dialogs. IPrangeForm converts its two boxes with cIPrange.IPstr_to_long and
 * closes with OK only when both parse and the last address is not below the first; the result is
 * then in range. To edit an existing range, the caller sets range and calls prefill before showing
 * the form. FormNeverblockUser closes with OK straight from its button, and the caller reads
 * tbAccount without any check here.
 */
using System;
using System.Windows.Forms;

namespace BotFenceAdmin
    {
    /// <summary>
    /// Asks for an address range: its first and last address.
    /// </summary>
    public class IPrangeForm : Form
        {
        /// <summary>
        /// Input to prefill, which needs it non-null; after OK it holds a newly built range.
        /// </summary>
        public Seldenix.cIPrange range;
        private TextBox tbStartIP = new TextBox() { Left = 100, Top = 12, Width = 150 };
        private TextBox tbEndIP = new TextBox() { Left = 100, Top = 40, Width = 150 };
        private ErrorProvider errorProvider1 = new ErrorProvider();

        public IPrangeForm()
            {
            // None keeps the form open on OK, including Enter through AcceptButton; btnOK_Click
            // sets OK only after the checks pass.
            Button btnOK = new Button() { Text = "OK", Left = 94, Top = 72, DialogResult = DialogResult.None };
            Button btnCancel = new Button() { Text = "Cancel", Left = 175, Top = 72, DialogResult = DialogResult.Cancel };
            Text = "Address range";
            ClientSize = new System.Drawing.Size(280, 107);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(new Label() { Text = "First address", Left = 12, Top = 15, Width = 85 });
            Controls.Add(new Label() { Text = "Last address", Left = 12, Top = 43, Width = 85 });
            Controls.Add(tbStartIP);
            Controls.Add(tbEndIP);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            errorProvider1.ContainerControl = this;
            btnOK.Click += btnOK_Click;
            }

        /// <summary>
        /// Shows the range that was set before.
        /// </summary>
        public void prefill()
            {
            tbStartIP.Text = Seldenix.cIPrange.long_to_IPstr(range.startIP);
            tbEndIP.Text = Seldenix.cIPrange.long_to_IPstr(range.endIP);
            }

        private void btnOK_Click(object sender, EventArgs e)
            {
            long start = Seldenix.cIPrange.IPstr_to_long(tbStartIP.Text);
            long end = Seldenix.cIPrange.IPstr_to_long(tbEndIP.Text);
            // Clearing first removes the markers left by an earlier failed attempt.
            errorProvider1.Clear();
            if(start == 0) errorProvider1.SetError(tbStartIP, "Enter an address such as 192.168.1.1.");
            if(end == 0 || end < start) errorProvider1.SetError(tbEndIP, "Enter an address not below the first one.");
            // Both boxes can be marked at once; returning keeps the dialog open for correction.
            if(start == 0 || end == 0 || end < start) return;
            // A new object is built, so a prefilled range is not changed when the user cancels.
            range = new Seldenix.cIPrange() { startIP = start, endIP = end };
            DialogResult = DialogResult.OK;
            }
        }

    /// <summary>
    /// Asks for the name of an account that is never blocked.
    /// </summary>
    public class FormNeverblockUser : Form
        {
        public TextBox tbAccount = new TextBox() { Left = 12, Top = 12, Width = 256 };

        public FormNeverblockUser()
            {
            // OK closes directly, so an empty account name can come back.
            Button btnOK = new Button() { Text = "OK", Left = 94, Top = 44, DialogResult = DialogResult.OK };
            Button btnCancel = new Button() { Text = "Cancel", Left = 175, Top = 44, DialogResult = DialogResult.Cancel };
            Text = "Account never blocked";
            ClientSize = new System.Drawing.Size(280, 79);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(tbAccount);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            }
        }
    }
