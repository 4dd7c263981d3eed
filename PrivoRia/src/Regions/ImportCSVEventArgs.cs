/*
 * Wraps a list of available field names, storing the given list reference rather than a copy.
 */
using System.Collections.Generic;

namespace PrivoRia.Regions
{
    public class ImportCSVEventArgs
    {
        public ImportCSVEventArgs(List<string> availableFields)
        {
            AvailableFields = availableFields;
        }

        public List<string> AvailableFields { get; }
    }
}
