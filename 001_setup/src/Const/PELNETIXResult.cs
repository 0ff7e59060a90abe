/*
 * Simple outcome holder made of a success flag and a message; no logic ties the two together.
 */
namespace VelsaZo
{
    public class PELNETIXResult
    {
        private bool result;

        public bool Result
        {
            get { return result; }
            set { result = value; }
        }

        private string message;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }


    }
}
