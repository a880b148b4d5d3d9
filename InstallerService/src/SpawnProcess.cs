using System;
using System.Diagnostics;

namespace InstallerService
{
    public static class SpawnProcess
    {
        /// <summary>
        /// This Function runs a program from C# without blocking the program for execution until completion of the run.
        /// </summary>
        /// <param name="program">  The program to use for the spawning. </param>
        /// <param name="working_directory">  The working directory of the program. </param>
        /// <returns>
        /// Returns the object SpawnProcessResult which has three attributes pid, proc, info:
        /// When pid is >=0, then the process was created, with a pid of the integer in pid, and the object in proc.
        /// The string in info reflects the information about running the process, and may contain an exception.
        /// When pid is <0, then the run was unsuccessful, and info will contain the exceptions.
        /// </returns>
        public static SpawnProcessResult runProgram(string program, string working_directory)
        {
            // With empty arguments and no quotes, the program is started with Arguments set to a
            // single space.
            return runProgram(program, "", working_directory, false);
        }

        /// <summary>
        /// This function kills a process using the pid
        /// </summary>
        /// <param name="id">  The pid of the process to kill. </param>
        public static void KillProcessById(int id)
        {
            System.Diagnostics.Process target;
            // Throws if no process has this id, and Kill throws if the process has already exited;
            // neither is caught here.
            target = System.Diagnostics.Process.GetProcessById(id);
            target.Kill();
        }

        /// <summary>
        /// This Function runs a program from C# without blocking the program for execution until completion of the run.
        /// </summary>
        /// <param name="program">  The program to use for the spawning. </param>
        /// <param name="arguments">  The arguments to use for running the program. </param>
        /// <param name="working_directory">  The working directory of the program. </param>
        /// <param name="quotes">  Should the arguments be surrounded by quotes </param>
        /// <returns>
        /// Returns the object SpawnProcessResult which has three attributes pid, proc, info:
        /// When pid is >=0, then the process was created, with a pid of the integer in pid, and the object in proc.
        /// The string in info reflects the information about running the process, and may contain an exception.
        /// When pid is <0, then the run was unsuccessful, and info will contain the exceptions.
        /// </returns>
        public static SpawnProcessResult runProgram(string program, string arguments, string working_directory, bool quotes)
        {
            string output = "";
            SpawnProcessResult res = new SpawnProcessResult();

            try
            {
                ProcessStartInfo proc_info = new ProcessStartInfo();
                Process proc;

                if (quotes == true)
                {
                    output = output + program + " \"" + arguments + "\"\n";

                    proc_info.FileName = program;
                    // The whole argument string is wrapped in one pair of quotes, so the program
                    // receives it as a single argument.
                    proc_info.Arguments = " \"" + arguments + "\"";
                }
                else
                {
                    output = output + program + " " + arguments + "\n";
                    proc_info.FileName = program;
                    proc_info.Arguments = " " + arguments;
                }

                proc_info.CreateNoWindow = true;
                proc_info.UseShellExecute = false;
                proc_info.WorkingDirectory = working_directory;
                // Redirecting standard input requires UseShellExecute to be false; the child reads
                // from a pipe held through res.proc.
                proc_info.RedirectStandardInput = true;
                proc_info.RedirectStandardOutput = false;
                proc_info.RedirectStandardError = false;

                proc = new Process();
                proc.StartInfo = proc_info;
                // Lets callers attach an Exited handler to res.proc.
                proc.EnableRaisingEvents = true;
                // Returns right after the start and never waits for the process to exit.
                proc.Start();

                output = output + "Process Created Wid PID: " + proc.Id;

                res.pid = proc.Id;
                res.proc = proc;
                res.info = output;

            }
            catch (Exception e)
            {
                // The command line is already in output, so info shows which command failed.
                output = output + "\n" + e.Message + "\n\n";

                // A pid of -1 marks failure; res.proc is left unset.
                res.pid = -1;
                res.info = output;
            }

            return res;
        }
    }
}
