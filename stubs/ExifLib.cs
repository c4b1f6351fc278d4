// Stand-in for ExifLib, which no package registry serves: the members File Processor calls,
// reading the EXIF tags with MetadataExtractor.
using System;
using System.Collections.Generic;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    /// <summary>
    /// EXIF tags by their tag id.
    /// </summary>
    public enum ExifTags
    {
        DateTimeDigitized = 0x9004
    }

    /// <summary>
    /// Reads the EXIF directories of an image file; throws when the file cannot be read.
    /// </summary>
    public class ExifReader : IDisposable
    {
        private readonly List<ExifDirectoryBase> directories;

        public ExifReader(string fileName)
        {
            directories = ImageMetadataReader.ReadMetadata(fileName).OfType<ExifDirectoryBase>().ToList();
        }

        public bool GetTagValue(ExifTags tag, out DateTime result)
        {
            foreach (ExifDirectoryBase directory in directories)
            {
                if (directory.TryGetDateTime((int)tag, out result)) { return true; }
            }
            result = DateTime.MinValue;
            return false;
        }

        public void Dispose()
        {
            directories.Clear();
        }
    }
}
