/*
 * Input checks for a settings dialog. Each one returns false when the box is fine. Otherwise it
 * puts the error text on the box and switches to the tab that holds it, then returns true, so a
 * caller can OR several checks together. Conversions parses text with 0 as the fallback.
 * TrialExpiredForm is a fixed notice with an OK button.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Seldenix
    {
    /// <summary>
    /// Checks of a dialog's boxes. Each returns true on an error: it then puts the error text on
    /// the box and shows the page that holds it.
    /// </summary>
    public class Validation
        {
        public static bool IsEmailNotDotLocal(TextBox tb, ErrorProvider errorProvider, TabControl tabControl, TabPage tabPage)
            {
            string email = tb.Text.Trim();
            // Needs a single @, no whitespace and a dot after the @. An ending of .local is
            // rejected in any letter case, so a domain ending in .LOCAL fails too.
            if(Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$") && !email.ToLowerInvariant().EndsWith(".local"))
                return false;
            return Error(tb, "Enter an e-mail address that can be reached from outside (not .local).", errorProvider, tabControl, tabPage);
            }

        public static bool IsNumberMinMax(TextBox tb, int min, int max, ErrorProvider errorProvider, TabControl tabControl, TabPage tabPage)
            {
            int value;
            // Both bounds are inclusive. Non-numbers and values beyond the int range fail TryParse
            // and so count as errors.
            if(int.TryParse(tb.Text.Trim(), out value) && value >= min && value <= max)
                return false;
            return Error(tb, string.Format("Enter a number from {0} to {1}.", min, max), errorProvider, tabControl, tabPage);
            }

        public static bool IsExistingFilename(TextBox tb, ErrorProvider errorProvider, TabControl tabControl, TabPage tabPage)
            {
            // The trimmed text is tested; a relative path is resolved against the current
            // directory.
            if(tb.Text.Trim() != "" && File.Exists(tb.Text.Trim()))
                return false;
            return Error(tb, "Choose an existing file.", errorProvider, tabControl, tabPage);
            }

        private static bool Error(TextBox tb, string message, ErrorProvider errorProvider, TabControl tabControl, TabPage tabPage)
            {
            errorProvider.SetError(tb, message);
            // Selecting the page makes the marked box visible to the user.
            tabControl.SelectedTab = tabPage;
            return true;
            }
        }

    public class Conversions
        {
        public static int String_to_Int32_or_zero(string text)
            {
            int value;
            // Null, empty, non-numeric and overflowing text all give 0, which cannot be told apart
            // from a real "0".
            return int.TryParse(text, out value) ? value : 0;
            }
        }

    /// <summary>
    /// Tells the user that the trial has ended.
    /// </summary>
    public class TrialExpiredForm : Form
        {
        public TrialExpiredForm()
            {
            Label text = new Label() { Left = 12, Top = 12, Width = 336, Height = 48, Text = "The trial period has ended. Attacks are still recorded, but no address is blocked until a licence is entered." };
            Button btnOK = new Button() { Text = "OK", Left = 273, Top = 68, DialogResult = DialogResult.OK };
            Text = "Trial ended";
            ClientSize = new System.Drawing.Size(360, 103);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(text);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            }
        }
    }
