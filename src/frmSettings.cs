/*
 * Edits the server host and client port kept in setting.ini, which FrmMain reads only at startup.
 * Load fills both boxes from the file, using the built-in defaults when the file is missing or a
 * value is blank. Save checks the port, rewrites the file and closes with DialogResult.OK, which
 * FrmMain answers by exiting.
 */
using System;
using System.Windows.Forms;

using System.IO;

namespace DalriFen
{
    public partial class frmSettings : Form
    {
        private IniFile ini = new IniFile();
        string iniConfigPath = "setting.ini";

        public frmSettings()
        {
            InitializeComponent();

        }

        private void frmSettings_Load(object sender, EventArgs e)
        {
            if (File.Exists(iniConfigPath))
            {
                ini.Load(iniConfigPath, false);
                this.txtServer.Text = ini["server"]["host"].ToString();
                // A blank host falls back to the default, while a nonblank value is shown as
                // stored; the port follows the same rule.
                if (ini["server"]["host"].ToString().Trim() == "")
                {
                    this.txtServer.Text = "http://demo.mibelor.example";
                }
                this.txtPort.Text = ini["client"]["port"].ToString();
                if (ini["client"]["port"].ToString().Trim() == "")
                {
                    this.txtPort.Text = "18081";
                }
            }
            else
            {
                // 파일이 없는 경우
                this.txtServer.Text = "http://demo.mibelor.example";
                this.txtPort.Text = "18081";
            }


        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // An empty port is saved as empty. Any other text must parse to 1 through 65535, so 0
            // or 70000 is rejected and nothing is written.
            if (!this.txtPort.Text.Equals("")) { 
                int portValue;
                if (!int.TryParse(this.txtPort.Text, out portValue) || portValue < 1 || portValue > 65535) {
                    MessageBox.Show("포트값이 잘못되었습니다.(최대 65535)");
                    return;
                }

            }
            ini["server"]["host"] = this.txtServer.Text;
            ini["client"]["port"] = this.txtPort.Text;
            ini.Save(iniConfigPath, FileMode.Create);

            this.DialogResult = DialogResult.OK;
            this.Close();

        }

        private void txtPort_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Typed characters other than digits and Backspace are swallowed; the range check still
        /// happens in btnSave_Click.
        /// </summary>
        private void txtPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // 숫자만 입력가능하게 
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != Convert.ToChar(Keys.Back))
                e.Handled = true;
        }
    }
}
