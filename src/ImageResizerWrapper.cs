/*
 * Adapts ImageResizer to the per-file callback used by Program. The constructor reads size, method
 * and output options from the command line once. ResizeImage then writes each image, under its own
 * name, into an output folder chosen from those options. The method defaults to "max", so images
 * are not enlarged unless another method is given.
 */
using System;
using System.IO;

namespace File_Processor
{
    class ImageResizerWrapper
    {
        int width;
        int height;
        string method = "max";
        bool overwrite;
        string out_path = "";
        string out_folder = "";
        string path="";

        /// <summary>
        /// -path is read in a separate first pass and made absolute without a trailing separator,
        /// so its length can strip the prefix from each file's directory in ResizeImage.
        /// </summary>
        public ImageResizerWrapper(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-path") && args.Length > i + 1)
                {
                    path=Path.GetFullPath(args[i + 1]).TrimEnd(Path.DirectorySeparatorChar);
                }
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-width") && args.Length > i + 1)
                {
                    // TryParse leaves 0 on bad input, and newWidthHeight treats 0 as "not
                    // requested" for that side.
                    int.TryParse(args[i + 1], out width);

                }
                else if (args[i].Equals("-height") && args.Length > i + 1)
                {
                    int.TryParse(args[i + 1], out height);
                }
                else if (args[i].Equals("-method") && args.Length > i + 1)
                {
                    method = args[i + 1];
                }
                else if (args[i].Equals("-out_path") && args.Length > i + 1)
                {
                    // Output is mirrored under -out_path by cutting the full -path prefix off each
                    // file's directory, so this relies on files lying under -path.
                    out_path = args[i + 1] + Path.DirectorySeparatorChar;
                }
                else if (args[i].Equals("-out_folder") && args.Length > i + 1)
                {
                    // Names a subfolder created inside each file's own directory.
                    out_folder = Path.DirectorySeparatorChar + args[i + 1] + Path.DirectorySeparatorChar;
                }
                else if (args[i].Equals("-out_overwrite"))
                {
                    overwrite = true;
                }
            }
        }


        public bool ResizeImage(FileInfo file, string[] args)
        {
            // By default, output goes to a "resized" subfolder next to the file; -out_folder takes
            // priority over -out_path.
            string t_save = file.DirectoryName + Path.DirectorySeparatorChar + "resized" + Path.DirectorySeparatorChar;
            bool save_file = true;
            if (!String.IsNullOrEmpty(out_folder))
            {
                t_save = file.Directory + out_folder;
            }
            else if (!String.IsNullOrEmpty(out_path))
            {
                t_save = out_path + file.Directory.ToString().Substring(path.Length) + Path.DirectorySeparatorChar;
            }

             // Without -out_overwrite, an existing output file with the same name is kept and the
             // file counts as not processed.
             if (!overwrite && System.IO.File.Exists(t_save + file.Name)) { save_file = false; }

             if (save_file)
             {
                 if (!Directory.Exists(t_save))
                 {
                     Directory.CreateDirectory(t_save);
                 }
                 File_Processor.ImageResizer.ResizeImage(file.FullName, t_save + file.Name, width, height, method);
                 // ImageResizer hides its errors, so the output file's existence is the only
                 // success check here; true is returned either way.
                 if (System.IO.File.Exists(t_save + file.Name))
                 {
                     Console.WriteLine("Image saved: " + t_save + file.Name);
                 }
                 else
                 {
                     Console.WriteLine("Image could not be saved: " + t_save + file.Name);
                 }
                 return true;
             }
             else
             {
                 return false;
             }
        }


    }
}
