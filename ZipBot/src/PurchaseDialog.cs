/*
 * Shows the trial uses left and a Buy button that tries to purchase through the ZipBotLib passed
 * in. A completed purchase closes the dialog with OK; a failed one leaves it open with a message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZipBotDll;

namespace ZipBot
{
    /// <summary>
    /// Buys ZipBot through the form's own ZipBotLib, which ends the trial once the purchase is paid.
    /// </summary>
    public class PurchaseDialog : System.Windows.Forms.Form
    {
        private ZipBotLib zipbotlib = null;
        private Label status = null;

        public PurchaseDialog(ZipBotLib zipbotlib)
        {
            this.zipbotlib = zipbotlib;
            this.Text = "Purchase ZipBot";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(240, 90);

            status = new Label();
            // Read once when the dialog is built; the count is not refreshed while the dialog is
            // open.
            status.Text = "Trial uses left: " + zipbotlib.uses;
            status.Location = new Point(10, 10);
            status.Size = new Size(220, 35);
            this.Controls.Add(status);

            Button buy = new Button();
            buy.Text = "Buy";
            buy.Location = new Point(82, 55);
            buy.Click += new EventHandler(buy_Click);
            this.Controls.Add(buy);
        }

        private void buy_Click(object sender, EventArgs e)
        {
            if (zipbotlib.Purchase())
            {
                // Setting DialogResult closes a dialog that is shown modally.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                // The dialog stays open, so Buy can be pressed again.
                status.Text = "The purchase was not completed.";
            }
        }
    }
}
