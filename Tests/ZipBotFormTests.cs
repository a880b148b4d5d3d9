/*
 * Drives the ZipBot form as a user would: it drops files on the form's two panels, waits for the
 * use count in the title to change, and buys through the Purchase menu. Every form body runs on
 * one STA thread fed through a queue, and OnFormThread waits for each body and rethrows its
 * failure on the test thread. PumpUntil pumps that thread's messages so posted progress events
 * arrive, and Buy answers the modal dialog from an Idle handler.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SellerStore;
using Xunit;
using ZipBot;

public class ZipBotFormTests : TrialTest
{
    // The forms run on one thread of their own, as Main runs the form, so that their events come through its
    // message loop; one for all tests, since Mono posts every thread's calls to the first thread that made a form.
    static readonly BlockingCollection<Action> formThread = StartFormThread();

    static BlockingCollection<Action> StartFormThread()
    {
        BlockingCollection<Action> work = new BlockingCollection<Action>();
        Thread thread = new Thread(() =>
        {
            // Runs queued bodies in order and blocks while the queue is empty; the background flag
            // lets the process end while it still waits.
            foreach (Action body in work.GetConsumingEnumerable())
                body();
        });
        thread.IsBackground = true;
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return work;
    }

    static void OnFormThread(Action body)
    {
        Exception error = null;
        using (ManualResetEvent done = new ManualResetEvent(false))
        {
            formThread.Add(() =>
            {
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    error = e;
                }
                // Set after the catch, so the waiting test is released whether or not the body
                // threw.
                done.Set();
            });
            done.WaitOne();
        }
        // Rethrows with the form thread's stack trace kept, so the test fails with the assertion's
        // own message.
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
    }

    static void PumpUntil(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(30);
        while (!done() && DateTime.Now < end)
        {
            // Handles pending messages, among them the events that ZipBotLib posts to this thread.
            Application.DoEvents();
            Thread.Sleep(20);
        }
        // Fails if the deadline passed first.
        Assert.True(done());
    }

    // Raises the panel's DragEnter, then DragDrop where it was taken, as a file manager's drop does.
    static DragDropEffects Drop(Form form, int panel, IDataObject data)
    {
        Control target = form.Controls[panel];
        // No keys are held and the point is 0, 0; Copy and Move are allowed, and the effect starts
        // at None for DragEnter to set.
        DragEventArgs e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
        Raise(target, "OnDragEnter", e);
        if (e.Effect != DragDropEffects.None)
            Raise(target, "OnDragDrop", e);
        return e.Effect;
    }

    static void Raise(Control target, string method, DragEventArgs e)
    {
        // The handlers are protected, so reflection is needed to reach them.
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
    }

    static IDataObject Files(string path)
    {
        return new DataObject(DataFormats.FileDrop, new[] { path });
    }

    // Clicks Purchase; once its dialog is up, presses Buy, closes the dialog and returns what it said.
    static string Buy(MenuItem purchase)
    {
        string said = null;
        EventHandler idle = null;
        idle = delegate
        {
            // Idle can fire before the dialog is shown, so the handler does nothing until the
            // dialog is visible.
            PurchaseDialog dialog = Application.OpenForms.OfType<PurchaseDialog>().FirstOrDefault();
            if (dialog == null || !dialog.Visible)
                return;
            // Removed first so that the dialog is answered only once.
            Application.Idle -= idle;
            dialog.Controls.OfType<Button>().Single(b => b.Text == "Buy").PerformClick();
            said = dialog.Controls.OfType<Label>().Single().Text;
            dialog.Close();
        };
        Application.Idle += idle;
        purchase.PerformClick();
        return said;
    }

    [Fact]
    public void ADroppedFolderIsZippedAndADroppedZipIsUnzipped()
    {
        string data = MakeFolder("data");
        OnFormThread(() =>
        {
            // The run's events must reach the panels on the form's thread, not the working one.
            Control.CheckForIllegalCrossThreadCalls = true;
            using (Form form = new ZipBot.ZipBot())
            {
                form.Show();
                Assert.Equal("ZipBot: (10 uses left)", form.Text);
                Assert.Equal(DragDropEffects.Copy, Drop(form, 0, Files(data)));
                PumpUntil(() => form.Text == "ZipBot: (9 uses left)");

                // The folder is moved aside so that the unzip recreates data, which is then
                // compared with the moved original.
                Directory.Move(data, data + "_in");
                Assert.Equal(DragDropEffects.Copy, Drop(form, 1, Files(data + ".zip")));
                PumpUntil(() => form.Text == "ZipBot: (8 uses left)");
            }
        });
        AssertSameFiles(data + "_in", data);
    }

    [Fact]
    public void ATextDragIsRefused()
    {
        OnFormThread(() =>
        {
            using (Form form = new ZipBot.ZipBot())
            {
                // Plain text carries no file drop, so neither panel accepts it.
                Assert.Equal(DragDropEffects.None, Drop(form, 0, new DataObject("some text")));
                Assert.Equal(DragDropEffects.None, Drop(form, 1, new DataObject("some text")));
            }
        });
    }

    [Fact]
    public void OnlyAPaidPurchaseDropsThePurchaseMenuAndTheTrialTitle()
    {
        OnFormThread(() =>
        {
            using (Form form = new ZipBot.ZipBot())
            {
                form.Show();
                MenuItem purchase = form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Purchase");
                // With the store unpaid, Buy leaves this message showing and the menu and title
                // unchanged.
                Assert.Equal("The purchase was not completed.", Buy(purchase));
                Assert.Contains(purchase, form.Menu.MenuItems.Cast<MenuItem>());
                Assert.Equal("ZipBot: (10 uses left)", form.Text);

                // Once paid, the purchase ends the trial, which removes the menu item and the use
                // count from the title.
                Store.paid = true;
                Buy(purchase);
                Assert.DoesNotContain(purchase, form.Menu.MenuItems.Cast<MenuItem>());
                Assert.Equal("ZipBot", form.Text);
            }
        });
    }
}
