/*
 * Builds a fixed-size window with two drop panels, one that compresses and one that decompresses
 * files, and passes the dropped file lists to a ZipBotLib instance on a new thread. The drag-enter
 * handlers decide whether a drag is accepted and store its file paths in compressFiles or
 * decompressFiles, which the thread started by the matching drop handler then reads. The library's
 * start, increment and end events drive each panel's progress bar, disable the panel while work
 * runs, and refresh the title from the trial state. Closing the form invokes the library's cancel
 * methods through the delegate behind OnCancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZipBotDll;
using ZipBot.Properties;
using System.Threading;
using System.IO;
using System.Runtime.CompilerServices;

namespace ZipBot
{
    public class ZipBot : System.Windows.Forms.Form
	{
        public delegate void CancelEventHandler();
        public event CancelEventHandler OnCancel
        {
            // Add and remove lock on the form instance, so subscribers from different threads
            // cannot lose each other's delegate combination.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                cancelHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                cancelHandlers -= value;
            }
        }

        private System.ComponentModel.IContainer components = null;
        private Panel compPanel = null;
        private Panel dcompPanel = null;
        private MainMenu menu = null;
        private MenuItem about = null;
        private MenuItem help = null;
        private MenuItem file = null;
        private MenuItem exit = null;
        private MenuItem purchase = null;
        /// <summary>
        /// Set to 1 when either panel accepts a drag-enter and to 0 when one refuses it; both
        /// panels share this one field.
        /// </summary>
        private int dState = 0;
        /// <summary>
        /// Filled by compPanel_DragEnter and read by handleCompress; it stays null until a drag is
        /// first accepted over the compress panel.
        /// </summary>
        private string[] compressFiles = null;
        private string[] decompressFiles = null;

        /// <summary>
        /// InitializeComponent adds both the compress and the decompress cancel methods of
        /// zipbotlib, so one invocation cancels both kinds of work.
        /// </summary>
        private CancelEventHandler cancelHandlers = null;
        private AboutDialog aboutDialog = null;
        private PurchaseDialog purchaseDialog = null;
        private ProgressBar compProgBar = null;
        private ProgressBar dcompProgBar = null;

        /// <summary>
        /// Created in InitializeComponent, whose event subscriptions feed every progress and title
        /// handler below.
        /// </summary>
        private ZipBotLib zipbotlib = null;

        public ZipBot()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Icon = Resources.robothead2;
			this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Size = new System.Drawing.Size(300, 215);
            this.MaximumSize = new System.Drawing.Size(300,215);
            this.MinimumSize = new System.Drawing.Size(300,215);
            this.AllowDrop = true;

            zipbotlib = new ZipBotLib();
            zipbotlib.OnCompIncrement += new ZipBotLib.ActionIncrementEventHandler(zipbotlib_OnCompIncrement);
            zipbotlib.OnCompStart += new ZipBotLib.ActionMaxEventHandler(zipbotlib_OnCompStart);
            zipbotlib.OnCompEnd += new ZipBotLib.ActionEndEventHandler(zipbotlib_OnCompEnd);

            if (zipbotlib.trial)
            {
                switch (zipbotlib.uses)
                {
                    case 0: this.Text = "ZipBot (No uses left)"; break;
                    case 1: this.Text = "ZipBot: (1 use left)"; break;
                    default: this.Text = "ZipBot: (" + zipbotlib.uses + " uses left)"; break;
                }
            }
            else
            {
                this.Text = "ZipBot";
            }

            zipbotlib.OnDcompIncrement += new ZipBotLib.ActionIncrementEventHandler(zipbotlib_OnDcompIncrement);
            zipbotlib.OnDcompStart += new ZipBotLib.ActionMaxEventHandler(zipbotlib_OnDcompStart);
            zipbotlib.OnDcompEnd += new ZipBotLib.ActionEndEventHandler(zipbotlib_OnDcompEnd);
            zipbotlib.OnTrialOver += new ZipBotLib.TrialOver(zipbotlib_OnTrialOver);

            cancelHandlers += new CancelEventHandler(zipbotlib.delOnCompCancel);
            cancelHandlers += new CancelEventHandler(zipbotlib.delOnDcompCancel);

            menu = new MainMenu();
            this.Menu = menu;

            this.file = new MenuItem("File");
            this.menu.MenuItems.Add(file);

            exit = new MenuItem("Exit");
            this.file.MenuItems.Add(exit);
            exit.Click+=new EventHandler(exit_Click);

            help = new MenuItem("Help");
            this.menu.MenuItems.Add(help);
            help.Click += new EventHandler(help_Click);

            this.about = new MenuItem("About");
            this.menu.MenuItems.Add(about);
            about.Click+=new EventHandler(about_Click);

            if (zipbotlib.trial)
            {
                this.purchase = new MenuItem("Purchase");
                this.menu.MenuItems.Add(purchase);
                purchase.Click += new EventHandler(purchase_Click);
            }

            compPanel = new Panel();
            compPanel.BackColor = Color.White;
            compPanel.BorderStyle = BorderStyle.Fixed3D;
            compPanel.Width = 138; 
            compPanel.Height = 140;
            compPanel.Location = new Point(5,this.ClientRectangle.Top + 15);
            compPanel.AllowDrop = true;
            compPanel.DragDrop+=new DragEventHandler(compPanel_DragDrop);
            compPanel.DragEnter+=new DragEventHandler(compPanel_DragEnter);
            compPanel.DragOver+=new DragEventHandler(compPanel_DragOver);
            compPanel.BackgroundImage = Resources.compbot_plain_txtbar;
            this.Controls.Add(compPanel);
            compPanel.Show();

            this.compProgBar = new ProgressBar();
            compProgBar.Height = 15;
            compProgBar.Location = new Point(17, 65);
            compProgBar.BackColor = Color.White;
            compProgBar.ForeColor = Color.Gray;
            compProgBar.Style = ProgressBarStyle.Continuous;
            compProgBar.Size = new Size(0, 0);
            compPanel.Controls.Add(compProgBar);
            compProgBar.Show();

            dcompPanel = new Panel();
            dcompPanel.BackColor = Color.White;
            dcompPanel.BorderStyle=BorderStyle.Fixed3D;
            dcompPanel.Width = 138; 
            dcompPanel.Height = 140;
            dcompPanel.Location = new Point(compPanel.Right + 5,this.ClientRectangle.Top + 15);
            dcompPanel.AllowDrop = true;
            dcompPanel.DragDrop+=new DragEventHandler(dcompPanel_DragDrop);
            dcompPanel.DragEnter+=new DragEventHandler(dcompPanel_DragEnter);
            dcompPanel.DragOver+=new DragEventHandler(dcompPanel_DragOver);
            dcompPanel.BackgroundImage = Resources.decompbot;
            this.Controls.Add(dcompPanel);
            dcompPanel.Show();

            this.dcompProgBar = new ProgressBar();
            dcompProgBar.Height = 15;
            dcompProgBar.Location = new Point(17, 65);
            dcompProgBar.BackColor = Color.White;
            dcompProgBar.ForeColor = Color.Gray;
            dcompProgBar.Style = ProgressBarStyle.Continuous;
            dcompProgBar.Size = new Size(0, 0);
            dcompPanel.Controls.Add(dcompProgBar);
            dcompProgBar.Show();
		}
		#endregion

        /// <summary>
        /// The Purchase item exists only in trial mode, so it is removed only if the menu contains
        /// it; the title then drops the uses-left text.
        /// </summary>
        private void zipbotlib_OnTrialOver()
        {
            if(this.menu != null)
            {
                if(menu.MenuItems.Contains(purchase))
                {
                    menu.MenuItems.Remove(purchase);
                }

                this.Text = "ZipBot";
            }
        }

        private void purchase_Click(object sender, EventArgs e)
        {
            ShowPurchaseDialog();
        }

        /// <summary>
        /// A new dialog is made on each call and given the library; it is disposed once the modal
        /// call returns, because ShowDialog does not dispose the form itself.
        /// </summary>
        private void ShowPurchaseDialog()
        {
              purchaseDialog = new PurchaseDialog(this.zipbotlib);         
              purchaseDialog.StartPosition = FormStartPosition.CenterParent;
              purchaseDialog.ShowDialog(this);
              purchaseDialog.Dispose();
        }
		
		/// <summary>
		/// Undoes zipbotlib_OnDcompStart: the zero size hides the bar and the panel is enabled
		/// again, so handleDecompress accepts the next drop. The title is rebuilt from the
		/// library's current trial state; for example, uses = 3 gives "ZipBot: (3 uses left)".
		/// </summary>
		private void zipbotlib_OnDcompEnd(object sender, int e)
		{
			if(this.dcompProgBar != null)
			{
				dcompProgBar.Size = new Size(0,0);
			}
			
			if(dcompPanel != null)
			{
				dcompPanel.Enabled = true;
				dcompPanel.BackgroundImage = Resources.decompbot;
			}
		
			if (zipbotlib.trial)
			{
				switch (zipbotlib.uses)
				{
					case 0: this.Text = "ZipBot (No uses left)"; break;
					case 1: this.Text = "ZipBot: (1 use left)"; break;
					default: this.Text = "ZipBot: (" + zipbotlib.uses + " uses left)"; break;
				}
			}
			else
			{
				this.Text = "ZipBot";
			}
		}		
		
		/// <summary>
		/// Mirror of zipbotlib_OnDcompEnd for the compress panel: hides its bar, enables the panel
		/// again and rebuilds the title the same way.
		/// </summary>
		private void zipbotlib_OnCompEnd(object sender, int e)
		{
			if(this.compProgBar != null)
			{
				compProgBar.Size = new Size(0,0);
			}
			
			if(compPanel != null)
			{
				compPanel.Enabled = true;
				compPanel.BackgroundImage = Resources.compbot_plain_txtbar;
			}
			
			if (zipbotlib.trial)
			{
				switch (zipbotlib.uses)
				{
					case 0: this.Text = "ZipBot (No uses left)"; break;
					case 1: this.Text = "ZipBot: (1 use left)"; break;
					default: this.Text = "ZipBot: (" + zipbotlib.uses + " uses left)"; break;
				}
			}
			else
			{
				this.Text = "ZipBot";
			}
		}
		
		/// <summary>
		/// Resets the bar and makes it visible, with e.max as its range; with e.max = 5, the bar is
		/// full after five increment events. Disabling the panel is what makes a drop during the
		/// run get skipped in handleDecompress.
		/// </summary>
		private void zipbotlib_OnDcompStart(object sender, ZipBotDll.ActionMaxEventArgs e)
		{
			if(this.dcompProgBar != null)
			{
				dcompProgBar.Value = 0;
				
				dcompProgBar.Size = new Size(100,10);
        		dcompProgBar.Maximum = e.max;
			}
			
			if(this.dcompPanel != null)
			{
				dcompPanel.Enabled = false;
        		dcompPanel.BackgroundImage = Resources.decompbot_pr;
        		dcompPanel.Invalidate();
			}
		}
		
		/// <summary>
		/// Each event adds exactly one step whatever its arguments hold, and steps past Maximum are
		/// ignored, so extra events cannot overflow the bar.
		/// </summary>
		private void zipbotlib_OnDcompIncrement(object sender, ZipBotDll.ActionIncrementEventArgs e)
		{
			if(this.dcompProgBar != null)
			{
				if(this.dcompProgBar.Value < dcompProgBar.Maximum)
				{
					dcompProgBar.Increment(1);
				}
			}
		}
		
		/// <summary>
		/// Same as zipbotlib_OnDcompStart for the compress panel; handleCompress answers "Not
		/// Enabled" while the panel is disabled.
		/// </summary>
		private void zipbotlib_OnCompStart(object sender, ZipBotDll.ActionMaxEventArgs e)
		{
			if(this.compProgBar != null)
			{
				compProgBar.Value = 0;
				
				compProgBar.Size = new Size(100,10);
        		compProgBar.Maximum = e.max;
			}
			
			if(compPanel != null)
			{
				compPanel.Enabled = false;
        		compPanel.BackgroundImage = Resources.compbot_txtbar_PR;
        		compPanel.Invalidate();
			}
		}
		
		private void zipbotlib_OnCompIncrement(object sender, ZipBotDll.ActionIncrementEventArgs e)
		{
			if(this.compProgBar != null)
			{
				if(this.compProgBar.Value < compProgBar.Maximum)
				{
					compProgBar.Increment(1);
				}
			}
		}
		
		private void help_Click(object sender, EventArgs e)
		{
			// The help file is looked for only in the folder of the running executable.
			if(File.Exists(Application.StartupPath + "\\ZipBot.chm"))
			{
				Help.ShowHelp(this, Application.StartupPath + "\\ZipBot.chm");
			}
			else
			{
				MessageBox.Show(this, "Could not locate ZipBot help files.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		
        private void about_Click(object sender, EventArgs e)
		{
            aboutDialog = new AboutDialog();
            aboutDialog.StartPosition = FormStartPosition.CenterParent;
            aboutDialog.ShowDialog(this);
            aboutDialog.Dispose();
		}
        
        private void exit_Click(object sender, EventArgs e)
		{
			this.Close();
		}

        /// <summary>
        /// Refuses drags of ListView selections and of text. Modifier keys then choose the effect,
        /// using the DragEventArgs.KeyState bits 4 = Shift, 8 = Ctrl and 32 = Alt; any accepted
        /// drag stores its file list for the drop handler.
        /// </summary>
        private void dcompPanel_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            foreach(string s in e.Data.GetFormats())
            {
                if(s.Equals(@"System.Windows.Forms.ListView+SelectedListViewItemCollection"))
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }
            }

            if (dcompPanel != null)
            {
                if (e.Data.GetDataPresent(typeof(string)))
                {
                    dState = 0;
                    e.Effect = DragDropEffects.None;
                }
                else if ((e.KeyState & 40) == 40 && (e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link)
                {
                    // 40 is Ctrl plus Alt (8 + 32); with Link allowed this asks for a link, which
                    // is refused.
                    dState = 0;
                    e.Effect = DragDropEffects.None;
                }
                else if ((e.KeyState & 32) == 32 && (e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link)
                {
                    // Alt alone with Link allowed is also a link request and is refused.
                    dState = 0;
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    if ((e.KeyState & 4) == 4 && (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                    {
                        // Shift requests Move when the source allows it.
                        e.Effect = DragDropEffects.Move;
                        dState = 1;
                    }
                    else
                    if ((e.KeyState & 8) == 8 && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                    {
                        // Ctrl requests Copy when the source allows it.
                        e.Effect = DragDropEffects.Copy;
                        dState = 1;
                    }
                    else
                    if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                    {
                        // With no modifier, a source that allows Move still gets the Copy effect.
                        e.Effect = DragDropEffects.Copy;
                        dState = 1;
                    }
                    else
                    {
                        dState = 0;
                        e.Effect = DragDropEffects.None;
                        return;
                    }

                    // Only accepted drags reach this line, and each one replaces the previous
                    // list, so the drop works on the files seen at drag-enter.
                    this.decompressFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void dcompPanel_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {

        }

        private void dcompPanel_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Decompression runs on a new thread so the window keeps handling messages while the
            // library works.
            ThreadStart ts = new ThreadStart(this.handleDecompress);
            Thread t = new Thread(ts);
            t.Start();
        }

        private void compPanel_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {

        }

        /// <summary>
        /// Follows the same acceptance rules as dcompPanel_DragEnter but stores the paths in
        /// compressFiles.
        /// </summary>
        private void compPanel_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            foreach (string s in e.Data.GetFormats())
            {
                if (s.Equals(@"System.Windows.Forms.ListView+SelectedListViewItemCollection"))
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }
            }

            if (compPanel != null)
            {
                if (e.Data.GetDataPresent(typeof(string)))
                {
                    dState = 0;
                    e.Effect = DragDropEffects.None;
                }
                else if ((e.KeyState & 40) == 40 && (e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link)
                {
                    dState = 0;
                    e.Effect = DragDropEffects.None;
                }
                else if ((e.KeyState & 32) == 32 && (e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link)
                {
                    dState = 0;
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    if ((e.KeyState & 4) == 4 && (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                    {
                        e.Effect = DragDropEffects.Move;
                        dState = 1;
                    }
                    else
                    if ((e.KeyState & 8) == 8 && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                    {
                        e.Effect = DragDropEffects.Copy;
                        dState = 1;
                    }
                    else
                    if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                    {
                        e.Effect = DragDropEffects.Copy;
                        dState = 1;
                    }
                    else
                    {
                        dState = 0;
                        e.Effect = DragDropEffects.None;
                        return;
                    }

                    this.compressFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void compPanel_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Compression runs on its own thread, like decompression.
            ThreadStart ts = new ThreadStart(this.handleCompress);
            Thread t = new Thread(ts);
            t.Start();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The base Closing notification runs first; after it, every registered cancel delegate
            // is invoked.
            base.OnClosing (e);

            if (cancelHandlers != null)
            {
                this.cancelHandlers();
            }
        }

        /// <summary>
        /// Runs on the drop thread. It compresses only when there are files and the panel is
        /// enabled, and treats a return of -1 from Compress as failure. Any exception is shown with
        /// its stack trace instead of ending the thread.
        /// </summary>
        private void handleCompress()
        {
            try
            {
                if (compressFiles.Length > 0 && compPanel.Enabled == true)
                {
                    if (this.zipbotlib.Compress(compressFiles) == -1)
                        MessageBox.Show("Error encountered during compression operation.");
                }
                else
                {
                    MessageBox.Show("Not Enabled");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Any exception from decompression is shown, as handleCompress shows it.
        /// </summary>
        private void handleDecompress()
        {
            try
            {
                // Unlike handleCompress, a drop with no files or while the panel is disabled is
                // skipped without any message.
                if (decompressFiles.Length > 0 && dcompPanel.Enabled == true)
                {
                    if (this.zipbotlib.DeCompress(decompressFiles) == -1)
                        MessageBox.Show("Error encountered during decompression operation.");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " " + e.StackTrace);
            }
        }
	}
}
