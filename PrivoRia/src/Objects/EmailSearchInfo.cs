/*
 * Holds an email's subject, recipient and send time, each as a string.
 */
namespace PrivoRia.Objects
{
    public class EmailSearchInfo
    {
        public string subject { get; set; }

        public string recipient { get; set; }

        public string sent_at { get; set; }
    }
}
