/*
 * Renames photos and videos after the moment they were taken, in the form year-month-day
 * hour.minute.second followed by the lower-cased extension. The constructor reads the -silent and
 * -test flags into static fields, so every instance shares them. RenameFileByDateTaken picks a
 * date by extension. For .jpg it calls GetDateTaken, which tries an EXIF tag and then an image
 * property. For the listed video extensions it takes the earlier of creation and last-write time.
 * A date left at the 1900 sentinel means none was found, and the file is left alone.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using ExifLib;
namespace File_Processor
{
    class FileRenamer
    {
        /// <summary>
        /// Read once when the type is initialised. It is used only to shorten console messages by
        /// removing this text from both paths after lower-casing them.
        /// </summary>
        static string FileDirectory = Directory.GetCurrentDirectory();
        private static bool testMode = false;
        private static bool silentMode = false;
        /// <summary>
        /// Matches names already in the renamed format, such as "2012-05-03 14.07.09"; it checks
        /// digits only, not whether the values are valid dates.
        /// </summary>
        private static Regex regEx_StartsWithDate = new Regex(@"^[0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}\.[0-9]{2}\.[0-9]{2}");
        /// <summary>
        /// Flags are matched exactly and case-sensitively, and other arguments are ignored. Because
        /// the fields are static, a flag set here stays set for later instances.
        /// </summary>
        public FileRenamer(string[] args)
        {
          for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-silent"))
                {
                    silentMode = true;
                }
                else if (args[i].Equals("-test"))
                {
                    testMode = true;
                }
            }
        }
        public bool RenameFileByDateTaken(string file_path, string[] args)
        {
            return RenameFileByDateTaken(new FileInfo(file_path), args);
        }
        public bool RenameFileByDateTaken(FileInfo file, string[] args)
        {
            // 1900-01-01 midnight is the "no date found" sentinel; files with other extensions
            // keep it and are skipped.
            DateTime validDateTaken = DateTime.Parse("1900-01-01 00:00:00.000");

            string pieces_name = file.Name;
            string new_file_path = file.FullName;
            string pieces_extension = Path.GetExtension(new_file_path).ToLower();

           
            // Conforming names are reported and skipped before any metadata is read, so repeated
            // runs leave them unchanged.
            if (regEx_StartsWithDate.IsMatch(file.Name))
            {
                if (!silentMode) { Console.WriteLine(file.Name + " already conforms"); }
                return false;
            }
            if (pieces_extension == ".jpg")
            {
                validDateTaken = GetDateTaken(new_file_path);
            }
            else if (pieces_extension == ".mov" ||
            pieces_extension == ".mp4" ||
            pieces_extension == ".avi" ||
            pieces_extension == ".mpeg" ||
            pieces_extension == ".mpg" ||
            pieces_extension == ".f4v" ||
            pieces_extension == ".flv"
            )
            {
                // The earlier of the two timestamps is taken as the recording time; when they are
                // equal, the last-write time is used.
                if (file.CreationTime < file.LastWriteTime)
                {
                    validDateTaken = file.CreationTime;
                }
                else
                {
                    validDateTaken = file.LastWriteTime;
                }
            }
            // For 3 May 2012 14:07:09 this builds "2012-05-03 14.07.09". The year is not padded,
            // so years below 1000 give fewer than four digits.
            string proposedValidDate = validDateTaken.Year + "-" + zeroPadding(validDateTaken.Month) + "-" + zeroPadding(validDateTaken.Day) + " " + zeroPadding(validDateTaken.Hour) + "." + zeroPadding(validDateTaken.Minute) + "." + zeroPadding(validDateTaken.Second);
            // The check compares the formatted text with the sentinel, so a real timestamp of
            // exactly 1900-01-01 midnight is also skipped.
            if (proposedValidDate != "1900-01-01 00.00.00")
            {
                string newFileName = proposedValidDate + pieces_extension;
                string proposed_new_path = Path.GetDirectoryName(new_file_path) + Path.DirectorySeparatorChar + newFileName;


                // Skips names that already start with the proposed date; the length test keeps
                // Substring from throwing on short names.
                if ((pieces_name.Length < proposedValidDate.Length) || (pieces_name.Substring(0, proposedValidDate.Length) != proposedValidDate))
                {
                    int original_file_counter = 1;
                    // A collision adds a counter starting at 2. If "2012-05-03 14.07.09.jpg"
                    // exists, the next try is "2012-05-03 14.07.09.2.jpg", then ".3", and so on.
                    while (File.Exists(proposed_new_path))
                    {
                        original_file_counter++;
                        newFileName = proposedValidDate + "." + original_file_counter + pieces_extension;
                        proposed_new_path = Path.GetDirectoryName(new_file_path) + Path.DirectorySeparatorChar + newFileName;
                    }
                    // If the loop ends on the file's own current name, nothing is moved and false
                    // is returned.
                    if (pieces_name != newFileName)
                    {
                        if (!silentMode) { Console.WriteLine(new_file_path.ToLower().Replace(FileDirectory.ToLower(), "") + " --> " + proposed_new_path.ToLower().Replace(FileDirectory.ToLower(), "")); }


                        // In test mode the planned rename is printed but nothing moves, and true
                        // is still returned.
                        if (!testMode) { file.MoveTo(proposed_new_path); }
                        return true;
                    }



                }
            }
            return false;

        }
        /// <summary>
        /// Returns the sentinel when neither source gives a date; the empty catch blocks swallow
        /// every failure in both attempts.
        /// </summary>
        public static DateTime GetDateTaken(string filePath)
        {

            DateTime validDateTaken = DateTime.Parse("1900-01-01 00:00:00.000");
            try
            {
                using (ExifReader reader = new ExifReader(filePath))
                {
                    DateTime datePictureTaken;
                    // The digitised-time tag is tried first; if it is absent or reading fails, the
                    // value stays at the sentinel and the fallback below runs.
                    if (reader.GetTagValue(ExifTags.DateTimeDigitized, out datePictureTaken))

                    {
                        validDateTaken = datePictureTaken;
                    }
                }
            }
            catch { }
            if (validDateTaken == DateTime.Parse("1900-01-01 00:00:00.000"))
            {


                try
                {

                    using (System.Drawing.Image myImage = System.Drawing.Image.FromFile(filePath))
                    {
                        // The raw value of property 306 is read as UTF-8 text. Colons in its first
                        // ten characters become dashes so DateTime.Parse accepts it, turning
                        // "2012:05:03 14:07:09" into "2012-05-03 14:07:09".
                        System.Drawing.Imaging.PropertyItem propItem = myImage.GetPropertyItem(306);
                        string dateTaken = System.Text.Encoding.UTF8.GetString(propItem.Value).Trim();
                        string sub = dateTaken.Substring(dateTaken.IndexOf(" "), dateTaken.Length - dateTaken.IndexOf(" "));
                        string dateAsString = dateTaken.Substring(0, 10);
                        dateAsString = dateAsString.Replace(":", "-");
                        dateTaken = dateAsString + sub;

                        validDateTaken = DateTime.Parse(dateTaken);
                    }
                }
                catch { }
            }
            return validDateTaken;
        }
        private static string zeroPadding(int value)
        {
            // A zero is prepended and dropped again if the result is longer than two characters: 7
            // gives "07", while 12 gives "012" and then "12".
            string result = "0" + value;
            if (result.Length > 2) { result = result.Substring(1); }
            return result;
        }
    }
}
