/*
 * Shows the password passed to the constructor in lblPwd and closes when its button is clicked. On
 * load it pumps pending messages while topmost, then turns topmost off, so it comes to the front
 * without staying there.
 */
using System;
using System.Windows.Forms;


namespace ViewerAllUser.Forms
{
    public partial class StrongEncPwdMessage : Form
    {

        public StrongEncPwdMessage(string pwd)
        {
            InitializeComponent();
            this.lblPwd.Text = pwd;
        }

        private void StrongEncPwdMessage_Load(object sender, EventArgs e)
        {
            //ダイアログの表示が画面の最前面になるようにします。
            this.TopMost = true;
            Application.DoEvents();
            this.TopMost = false;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }        
    }
}
