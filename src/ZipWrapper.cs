/*
 * Compresses each file into its own archive, named after the file with ".zip" appended, with the
 * file at the archive's root. The constructor reads -delete_on_success and -bzip2, the latter
 * case-insensitively. Existing .zip files are skipped and return false.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace File_Processor
{
    class ZipWrapper
    {
        bool delete_on_success = false;
        bool BZip2 = false;
        public ZipWrapper(string[] args)
        {
            Console.Write("Reading Args... ");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-delete_on_success"))
                {
                    delete_on_success = true;
                }
                if (args[i].ToLower().Equals("-bzip2"))
                {
                    BZip2 = true;
                }
            }
            Console.WriteLine("done.");
        }

        public bool ZipFile(FileInfo file, string[] args)
        {

            using (ZipFile zip = new Ionic.Zip.ZipFile())
            {
                if (file.Extension.ToLower() != ".zip")
                {
                    if (BZip2) { zip.CompressionMethod = Ionic.Zip.CompressionMethod.BZip2; }
                    Console.WriteLine("Zipping File: " + file.FullName);
                    zip.AddFile(file.FullName,"");
                    zip.Save(file.FullName + ".zip");
                    // The original is deleted only after Save returns, and a failed delete is
                    // ignored.
                    if (delete_on_success)
                    {
                        try { File.Delete(file.FullName); }
                        catch { }
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
