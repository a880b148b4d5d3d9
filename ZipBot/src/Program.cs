/*
 * Starts the GUI: the ZipBot form runs on this thread's message loop until it is closed.
 */
using System;
using System.Windows.Forms;

namespace ZipBot
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new ZipBot());
        }
    }
}
