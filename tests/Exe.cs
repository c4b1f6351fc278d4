/*
 * Lets the tests drive File_Processor.exe from outside. The exe runs under mono with a chosen
 * working folder, extra environment variables and quoted arguments, and the caller gets back its
 * standard output once it exits. Fresh temporary folders and small text files give each test its
 * own input to act on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace File_Processor.Tests
{
    /// <summary>
    /// Runs the built program in a child process, as a user does, and returns what it printed.
    /// </summary>
    static class Exe
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static string Run(string workingFolder, params string[] args)
        {
            return Run(workingFolder, new Dictionary<string, string>(), args);
        }

        public static string Run(string workingFolder, Dictionary<string, string> environment, params string[] args)
        {
            // Each argument, the exe path included, is wrapped in double quotes and joined with
            // spaces, so an argument holding spaces reaches the program as one argument.
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(Folder, "File_Processor.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = workingFolder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            foreach (var variable in environment) { info.EnvironmentVariables[variable.Key] = variable.Value; }
            using (Process process = Process.Start(info))
            {
                // Closing standard input at once gives the program end-of-file if it reads the
                // console, so it cannot sit waiting for input.
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit; waiting first could stall the
                // child once the redirected pipe's buffer fills.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public static string TempFolder()
        {
            // GetRandomFileName gives a new name under the system temp path, so each call yields a
            // separate folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        public static string Write(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
