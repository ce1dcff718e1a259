using System;
using System.Globalization;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;

namespace Seldenix
    {
    /// <summary>
    /// The licence server's contract: its yes is the activation code and the date the licence
    /// runs until; any other answer is a no.
    /// </summary>
    [ServiceContract]
    public interface ILicenseServer
        {
        [OperationContract]
        string[] ValidateLicense(string product, string ID, string Code);
        }

    /// <summary>
    /// Trial and licence state of a product, kept in the program's settings. A 30-day trial
    /// starts at the first start; a licence is an activation code that the licence server signed
    /// for this product, ID, code and end date.
    /// </summary>
    public class Licensing
        {
        public const int TrialDays = 30;
        // Public half of the licence server's signing key: an activation code is only checked here.
        private const string LicenseServerKey = "<RSAKeyValue><Modulus>th7NjlRrWZQvf2va2Hw41TvYg5SC84eTWtj+u2A7OSf9XLxQ8bS6EYqyp27GMkAQjT6AgiZFpDbfS8p6U0zvowByD6DHJ/apKPwjVvabmVrfW5T41PgA3dTkX8n439aV5C7azPvTdpzvny/H6BYWOJut68Gevgyc5z+hP67IL7k=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        private const string DateFormat = "yyyy-MM-dd";

        protected string Product;
        protected Settings_with_Licensing Settings;

        public Licensing(string product, Settings_with_Licensing settings)
            {
            Product = product;
            Settings = settings;
            }

        /// <summary>
        /// Starts the trial on first use and saves that date.
        /// </summary>
        public bool At_Program_Start()
            {
            if(string.IsNullOrEmpty(Settings.Init))
                {
                Settings.Init = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
                Settings.SaveSettings();
                }
            return Is_valid();
            }

        /// <summary>
        /// 0 trial over, 1 trial running, 2 licensed, 3 licence expired.
        /// </summary>
        public int Licensestate()
            {
            if(Activationcode_is_valid())
                return (DateTime.Today <= ParseDate(Settings.LicensedUntil)) ? 2 : 3;
            return (Trial_days_left() > 0) ? 1 : 0;
            }

        public bool Is_valid()
            {
            int state = Licensestate();
            return state == 1 || state == 2;
            }

        public int Trial_days_left()
            {
            if(string.IsNullOrEmpty(Settings.Init)) return TrialDays;
            return (int)Math.Ceiling((ParseDate(Settings.Init).AddDays(TrialDays) - DateTime.Now).TotalDays);
            }

        public void Maybe_warn_about_5_days_trial_left()
            {
            if(Licensestate() != 1 || Trial_days_left() > 5 || Settings.Warned_about_5_days_left) return;
            if(!Warn_about_5_days_trial_left(Trial_days_left())) return;
            Settings.Warned_about_5_days_left = true;
            Settings.SaveSettings();
            }

        public void Maybe_warn_about_license_expired()
            {
            if(Is_valid() || Settings.Warned_about_license_expired) return;
            if(!Warn_about_license_expired()) return;
            Settings.Warned_about_license_expired = true;
            Settings.SaveSettings();
            }

        /// <summary>
        /// Gives the warning; false when it could not be given, so that it is tried again.
        /// </summary>
        protected virtual bool Warn_about_5_days_trial_left(int days_left)
            {
            MessageBox.Show(string.Format("The trial of {0} ends in {1} days.", Product, days_left), Product);
            return true;
            }

        protected virtual bool Warn_about_license_expired()
            {
            return true;
            }

        /// <summary>
        /// Asks the user for the licence code.
        /// </summary>
        public void Activate()
            {
            using(Form form = new Form())
                {
                TextBox tbCode = new TextBox() { Left = 10, Top = 10, Width = 260, Text = Settings.Code };
                Button btnOK = new Button() { Text = "OK", Left = 195, Top = 40, DialogResult = DialogResult.OK };
                form.Text = "Licence code";
                form.ClientSize = new System.Drawing.Size(280, 75);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.Controls.Add(tbCode);
                form.Controls.Add(btnOK);
                form.AcceptButton = btnOK;
                if(form.ShowDialog() == DialogResult.OK)
                    Settings.Code = tbCode.Text.Trim();
                }
            }

        /// <summary>
        /// Asks the licence server named "LicenseServer" in the program's .config; only its yes
        /// sets the activation code and end date.
        /// </summary>
        public void Validate_license_online()
            {
            try
                {
                using(ChannelFactory<ILicenseServer> factory = new ChannelFactory<ILicenseServer>("LicenseServer"))
                    {
                    string[] answer = factory.CreateChannel().ValidateLicense(Product, Settings.ID, Settings.Code);
                    if(answer == null || answer.Length != 2) return;
                    string old_code = Settings.Activationcode, old_until = Settings.LicensedUntil;
                    Settings.Activationcode = answer[0];
                    Settings.LicensedUntil = answer[1];
                    if(!Activationcode_is_valid())
                        {
                        Settings.Activationcode = old_code;
                        Settings.LicensedUntil = old_until;
                        return;
                        }
                    Settings.SaveSettings();
                    }
                }
            catch(Exception)
                {
                // an unreachable licence server leaves the state as it was
                }
            }

        private bool Activationcode_is_valid()
            {
            try
                {
                using(RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                    {
                    rsa.FromXmlString(LicenseServerKey);
                    byte[] signed = Encoding.UTF8.GetBytes(Product + "|" + Settings.ID + "|" + Settings.Code + "|" + Settings.LicensedUntil);
                    return rsa.VerifyData(signed, "SHA256", Convert.FromBase64String(Settings.Activationcode));
                    }
                }
            catch(Exception)
                {
                return false;
                }
            }

        private static DateTime ParseDate(string date)
            {
            DateTime d;
            if(DateTime.TryParseExact(date, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d;
            return DateTime.MinValue;
            }
        }
    }
