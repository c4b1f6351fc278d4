/*
 * Command-line entry point that applies file operations (delete, resize, zip, S3 upload or rename
 * by date taken) to files. Main reads global options and collects absolute file paths given
 * directly as arguments. When -path is set, it builds a wrapper for each operation flag and hands
 * that wrapper's method to ProcessRequest as a ProcessFileDelegate. ProcessRequest runs the
 * delegate on the listed files first and then on the folder, recursing into subfolders if
 * requested. Every wrapper receives the full argument array and reads its own options from it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace File_Processor
{
    class Program
    {
        private delegate bool ProcessFileDelegate(FileInfo file, string[] args);
        /// <summary>
        /// Filled by Main and read by every ProcessRequest call, so each listed file is handled
        /// once per operation flag.
        /// </summary>
        static List<string> arg_files = new List<string>();

        static void Main(string[] args)
        {
            // With no arguments, help is shown and the program exits after ShowHelp waits for a
            // key.
            if (args.Length == 0)
            {
                ShowHelp();
                return;
            }

            string path = "";
            bool subfolders = false;
            bool pause_at_complete = false;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-path") && args.Length > i + 1)
                {
                    path = args[i + 1];
                }
                else if (args[i].Equals("-subfolders"))
                {
                    subfolders = true;
                }
                else if (args[i].Equals("-help"))
                {
                    // -help prints the help and waits for a key, but processing continues
                    // afterwards.
                    ShowHelp();
                }
                else if (args[i].Equals("-pause"))
                {
                    pause_at_complete = true;
                }
                else if (args[i].Length>3&&args[i].Substring(1, 2) == ":\\" && i - 1 >= 0 && args[i - 1] != "-path" &&  args[i - 1] != "-out_path")
                {
                    /* add to specific file processing array */
                    arg_files.Add(args[i]);
                }
            }
            // Operations run only when -path is given, even if files were listed. Each flag runs
            // in argument order, so two operation flags each process every file.
            if (!String.IsNullOrEmpty(path))
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].Equals("-delete"))
                    {
                        ProcessRequest(path, subfolders, new ProcessFileDelegate(DeleteFile), args);
                    }
                    else if (args[i].Equals("-resize"))
                    {
                        ImageResizerWrapper imageResizerWrapper = new ImageResizerWrapper(args);
                        ProcessRequest(path, subfolders, new ProcessFileDelegate(imageResizerWrapper.ResizeImage), args);
                    }
                    else if (args[i].Equals("-zip")||(args[i].ToLower().Equals("-bzip2")))
                    {
                        ZipWrapper processZip = new ZipWrapper(args);
                        ProcessRequest(path, subfolders, new ProcessFileDelegate(processZip.ZipFile), args);
                    }
                    else if (args[i].Equals("-s3"))
                    {
                        S3Wrapper processS3 = new S3Wrapper(args);
                        ProcessRequest(path, subfolders, new ProcessFileDelegate(processS3.PutObject), args);
                    }
                    else if (args[i].Equals("-renameToDateTaken"))
                    {
                        FileRenamer processFileRenamer = new FileRenamer(args);
                        ProcessRequest(path, subfolders, new ProcessFileDelegate(processFileRenamer.RenameFileByDateTaken), args);
                    }
                }
            }
            Console.WriteLine("Complete");
            if (pause_at_complete) { Console.ReadKey(); }

        }
        private static void ShowHelp()
        {
            string temp = "";
            temp += "*** File Processor *** \n";
            temp += "Written by Alex Sample\n";
            temp += "http://www.author.example\n";
            temp += "\n\n";
            Console.Write(temp);
            // readme.txt is looked up relative to the working directory.
            if (File.Exists("readme.txt"))
            {
                string[] myFileLines=File.ReadAllLines("readme.txt");
                foreach (string line in myFileLines)
                {
                    Console.WriteLine(line);
                }
            }
            else
            {
                Console.WriteLine("Read Me file not found");
            }
            Console.ReadKey();
            return;
        }
        private static void ProcessRequest(string path, bool subfolders, ProcessFileDelegate process, string[] args)
        {
            /* proccess specific files */
            Console.WriteLine("Processing Specified Files:");
            foreach (string specific_file in arg_files)
            {
                try
                {
                    // A failure on one file is reported and the rest continue; the delegate's
                    // boolean result is ignored.
                    process(new FileInfo(specific_file), args);
                }
                catch { Console.WriteLine("Processing Failed: " + specific_file); }
            }
            Console.WriteLine("~~~ ~~~ ~~~ \n");
            
            /* process folder */
            ProcessFolder(path, subfolders, process, args);
        }

        private static void ProcessFolder(string path, bool subfolders, ProcessFileDelegate process, string[] args)
        {
            DirectoryInfo folder = new DirectoryInfo(path);
            FileInfo[] files = folder.GetFiles();
            // Listed before the files are processed, so folders the operation creates are not walked.
            DirectoryInfo[] folders = folder.GetDirectories();
            Console.WriteLine("Processing Folder: " + path);
            Console.WriteLine(files.Length + " files");
            Console.WriteLine("~~~ ~~~ ~~~ \n");
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    process(files[i], args);
                }
                catch { Console.WriteLine("Processing Failed: " + files[i].Name); }
            }
            // Recursion is depth-first and starts only after the current folder's files are done.
            if (subfolders)
            {
                foreach (DirectoryInfo dInfo in folders)
                {
                    ProcessFolder(dInfo.FullName, subfolders, process, args);
                }

            }
        }
        /// <summary>
        /// Deletes files last written at or before the threshold. Without -days the threshold is
        /// now, so every file qualifies. A non-numeric -days value makes int.Parse throw, which the
        /// caller catches per file.
        /// </summary>
        private static bool DeleteFile(FileInfo file, string[] args)
        {
            DateTime thresh = DateTime.Now;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-days") && args.Length > i + 1)
                {
                    // -days 30 moves the threshold 30 days back; if -days appears more than once,
                    // the last one wins.
                    thresh = DateTime.Now.AddDays(-int.Parse(args[i + 1]));
                }
            }
            if (file.LastWriteTime <= thresh)
            {
                file.Delete();
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
