/*
 * Accumulates a multipart/form-data body as a string. Each AddFormData appends a delimiter and a
 * named text part, and Finish appends the closing delimiter only once, however often it is called;
 * ToString returns the text so far.
 */
using System.Text;
namespace RDS
{
    class MIMEBuilder
    {
        public string Tag;
        protected StringBuilder Builder;
        protected bool Final;

        public MIMEBuilder(string tag)
        {
            Tag = tag;
            Final = false;
            Builder = new StringBuilder();
        }

        public void AddFormData(string name, string value)
        {
            Builder.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", Tag, name, value);
        }

        public void Finish()
        {
            if (Final)
            {
                return;
            }
            Builder.AppendFormat("--{0}--", Tag);
            Final = true;
        }

        public override string ToString()
        {
            return Builder.ToString();
        }
    }
}
