/*
 * Builds a fixed-size About window that shows the program's name and its assembly version and is
 * closed with an OK button.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ZipBot
{
    public class AboutDialog : System.Windows.Forms.Form
    {
        public AboutDialog()
        {
            this.Text = "About ZipBot";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(220, 90);

            Label name = new Label();
            // The version is the one stamped on the running assembly.
            name.Text = "ZipBot\nVersion " + Assembly.GetExecutingAssembly().GetName().Version;
            name.Location = new Point(10, 10);
            name.Size = new Size(200, 35);
            this.Controls.Add(name);

            Button ok = new Button();
            ok.Text = "OK";
            // When the dialog is shown modally, OK closes it with this result; AcceptButton makes
            // Enter do the same.
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(72, 55);
            this.Controls.Add(ok);
            this.AcceptButton = ok;
        }
    }
}
