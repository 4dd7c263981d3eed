/*
 * Abstract base for email address processors; its constructor takes an aggregate-recipients flag
 * but only opens a verbose trace scope and keeps nothing.
 */
using TracerX;

namespace PrivoRia.Objects
{
    public abstract class BaseEmailAddressProcessor
    {
        private static readonly Logger Log = Logger.GetLogger("EmailAddressProcessor");
        

        public BaseEmailAddressProcessor(bool aggregateRecipientsEnabled)
        {
            using (Log.VerboseCall())
            {
            }
        }
    }
}
