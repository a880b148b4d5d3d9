/*
 * Holds what a process launch returns: process, info text, id and name.
 */
using System.Diagnostics;

namespace InstallerService
{
    public class SpawnProcessResult
    {
        public Process proc = null;
        public string info = "";
        public int pid = -1;
        public string name = "";
    }
}
