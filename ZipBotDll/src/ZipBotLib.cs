using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Microsoft.Win32;
using SellerStore;

namespace ZipBotDll
{
    public class ActionMaxEventArgs : EventArgs
    {
        /// <summary>
        /// The number of steps (entries) of the run.
        /// </summary>
        public int max;

        public ActionMaxEventArgs(int max)
        {
            this.max = max;
        }
    }

    public class ActionIncrementEventArgs : EventArgs
    {
    }

    public class ZipBotLib
    {
        public delegate void ActionMaxEventHandler(object sender, ActionMaxEventArgs e);
        public delegate void ActionIncrementEventHandler(object sender, ActionIncrementEventArgs e);
        public delegate void ActionEndEventHandler(object sender, int e);
        public delegate void TrialOver();

        public event ActionMaxEventHandler OnCompStart;
        public event ActionIncrementEventHandler OnCompIncrement;
        public event ActionEndEventHandler OnCompEnd;
        public event ActionMaxEventHandler OnDcompStart;
        public event ActionIncrementEventHandler OnDcompIncrement;
        public event ActionEndEventHandler OnDcompEnd;
        public event TrialOver OnTrialOver;

        private const string product = "ZipBot";
        private const string registryPath = @"Software\WELVEVEL\ZipBot";
        private const int trialUses = 10;

        /// <summary>
        /// The folder the output goes into; when null it goes beside each source.
        /// </summary>
        public string replaceDir = null;
        public bool trial;
        /// <summary>
        /// The uses left in the trial, kept in the registry across runs of both programs.
        /// </summary>
        public int uses;
        private volatile bool compCancel = false;
        private volatile bool dcompCancel = false;
        /// <summary>
        /// The events go to the thread that made this ZipBotLib, where it has a message loop (the form's), since
        /// the work runs on another thread; without one they are raised on the working thread.
        /// </summary>
        private SynchronizationContext context = SynchronizationContext.Current;

        public ZipBotLib()
        {
            trial = !Store.IsPaid(product);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath))
            {
                uses = (int)key.GetValue("Uses", trialUses);
            }
        }

        /// <summary>
        /// Buys ZipBot through the seller's store; once it is paid the trial is over.
        /// </summary>
        public bool Purchase()
        {
            if (!Store.Buy(product))
            {
                return false;
            }
            trial = false;
            if (OnTrialOver != null)
            {
                OnTrialOver();
            }
            return true;
        }

        public void delOnCompCancel()
        {
            compCancel = true;
        }

        public void delOnDcompCancel()
        {
            dcompCancel = true;
        }

        /// <summary>
        /// Makes each file or folder into a .zip of its name; returns -1 on failure or when no trial use is left.
        /// </summary>
        public int Compress(string[] paths)
        {
            if (!TakeUse())
            {
                return -1;
            }
            compCancel = false;
            int result = 0;
            try
            {
                string[] sources = new string[paths.Length];
                string[][] entries = new string[paths.Length][];
                int max = 0;
                for (int i = 0; i < paths.Length; i++)
                {
                    sources[i] = Path.GetFullPath(paths[i]).TrimEnd(Path.DirectorySeparatorChar);
                    entries[i] = Directory.Exists(sources[i]) ? Directory.GetFileSystemEntries(sources[i], "*", SearchOption.AllDirectories) : new string[] { sources[i] };
                    max += entries[i].Length;
                }
                Raise(OnCompStart, this, new ActionMaxEventArgs(max));
                for (int i = 0; i < sources.Length && !compCancel; i++)
                {
                    bool folder = Directory.Exists(sources[i]);
                    string name = folder ? Path.GetFileName(sources[i]) : Path.GetFileNameWithoutExtension(sources[i]);
                    string zipPath = Path.Combine(replaceDir ?? Path.GetDirectoryName(sources[i]), name + ".zip");
                    using (ZipArchive zip = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
                    {
                        foreach (string entry in entries[i])
                        {
                            if (compCancel)
                            {
                                break;
                            }
                            // A folder's entries are named from inside it, so the zip holds its tree.
                            string entryName = folder ? entry.Substring(sources[i].Length + 1).Replace(Path.DirectorySeparatorChar, '/') : Path.GetFileName(entry);
                            if (Directory.Exists(entry))
                            {
                                zip.CreateEntry(entryName + "/");
                            }
                            else
                            {
                                zip.CreateEntryFromFile(entry, entryName);
                            }
                            Raise(OnCompIncrement, this, new ActionIncrementEventArgs());
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = -1;
            }
            Raise(OnCompEnd, this, result);
            return result;
        }

        /// <summary>
        /// Extracts each .zip into a folder of its name; returns -1 on failure or when no trial use is left.
        /// </summary>
        public int DeCompress(string[] paths)
        {
            if (!TakeUse())
            {
                return -1;
            }
            dcompCancel = false;
            int result = 0;
            List<ZipArchive> zips = new List<ZipArchive>();
            try
            {
                int max = 0;
                foreach (string path in paths)
                {
                    zips.Add(ZipFile.OpenRead(path));
                    max += zips[zips.Count - 1].Entries.Count;
                }
                Raise(OnDcompStart, this, new ActionMaxEventArgs(max));
                for (int i = 0; i < paths.Length && !dcompCancel; i++)
                {
                    string folder = Path.Combine(replaceDir ?? Path.GetDirectoryName(Path.GetFullPath(paths[i])), Path.GetFileNameWithoutExtension(paths[i]));
                    foreach (ZipArchiveEntry entry in zips[i].Entries)
                    {
                        if (dcompCancel)
                        {
                            break;
                        }
                        string target = Path.Combine(folder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // A folder's entry has no name and only makes the folder.
                        if (entry.Name.Length > 0)
                        {
                            entry.ExtractToFile(target, true);
                        }
                        Raise(OnDcompIncrement, this, new ActionIncrementEventArgs());
                    }
                }
            }
            catch (Exception)
            {
                result = -1;
            }
            finally
            {
                foreach (ZipArchive zip in zips)
                {
                    zip.Dispose();
                }
            }
            Raise(OnDcompEnd, this, result);
            return result;
        }

        private void Raise(Delegate handler, params object[] args)
        {
            if (handler == null)
            {
                return;
            }
            if (context != null)
            {
                context.Post(delegate { handler.DynamicInvoke(args); }, null);
            }
            else
            {
                handler.DynamicInvoke(args);
            }
        }

        /// <summary>
        /// In the trial, takes one use from the registry; false when none is left.
        /// </summary>
        private bool TakeUse()
        {
            if (!trial)
            {
                return true;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath))
            {
                uses = (int)key.GetValue("Uses", trialUses);
                if (uses <= 0)
                {
                    return false;
                }
                uses--;
                key.SetValue("Uses", uses);
            }
            return true;
        }
    }
}
