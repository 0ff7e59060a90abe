/*
 * Plain data holder that pairs a file name with content of any type and a flag saying whether that
 * content must be unzipped; it has no behavior of its own.
 */
namespace VelsaZo
{
    public class FileMessage
    {
        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        private object content;

        public object Content
        {
            get { return content; }
            set { content = value; }
        }


        private bool needUnzip;

        public bool NeedUnzip
        {
            get { return needUnzip; }
            set { needUnzip = value; }
        }

    }
}
