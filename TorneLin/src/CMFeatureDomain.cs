/*
 * Pairs one domain name with the set of feature switches that apply to it.
 */
using TracerX;

namespace TorneLin
{
    public class CMFeatureDomain
    {
        private static readonly Logger Log = Logger.GetLogger("CMFeatureDomain");

        public CMFeatureDomain(string domain)
        {
            this.Domain = domain;
        }
        public string Domain { get; set; }

        public CMFeatures Features { get; set; }
    }
}
