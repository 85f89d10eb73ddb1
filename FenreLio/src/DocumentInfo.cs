/*
 * Describes an attached file by type, path, display name and size. The first constructor derives
 * the name and size from the path; the second takes them as given.
 */
using System;

namespace FenreLio
{
    public class DocumentInfo : IDate
    {
        /// <summary>
        /// The name is the part after the last '/', e.g. docs/a.pdf gives a.pdf; LastIndexOf
        /// returns -1 when there is no '/', so the path is kept whole. A null path leaves the name
        /// null and the size -1.
        /// </summary>
        public DocumentInfo(EDocumentType type, string path)
        {
            Type = type;
            FilePath = path;
            FileName = path;
            FileSize = -1;
            if(path != null)
            {
                FileName = path.Substring(path.LastIndexOf('/') + 1);
                FileSize = Utils.GetFileSize(path);
            }
                
        }

        public DocumentInfo(EDocumentType type, string path, string fileName, long fileSize)
        {
            Type = type;
            FilePath = path;
            FileName = fileName;
            FileSize = fileSize;
        }

        public string GetStringFileName()
        {
            return string.Format("{0} ({1})", FileName, Locale.GetTextFileSize(FileSize));
        }

        public EDocumentType Type { get; private set; }
        public string FilePath { get; private set; }
        public string FileName { get; private set; }
        public long FileSize { get; private set; }


        /// <summary>
        /// Encodes Type as a date for IDate: enum value 3 gives 1 January 2003.
        /// </summary>
        public DateTime Month
        {
            get
            {
                return new DateTime((int)Type + 2000, 1, 1);
            }
        }

    }
}
