/*
 * Holds the state of an inline mail response. A new instance starts with no inspector, non-HTML
 * format, external content blocked and an empty list of pre-existing links.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    internal class InlineResponse
    {
        internal InlineResponse()
        {
            InspectorExists = false;
            IsHtmlFormat = false;
            ExternalContentBlock = true;
            PreExistingLinks = new List<string>();
        }

        internal MailItem CurrentItem { get; set; }
        internal bool ExternalContentBlock { get; set; }
        internal bool InspectorExists { get; set; }
        internal bool IsHtmlFormat { get; set; }
        internal List<string> PreExistingLinks { get; set; }
        internal bool SendOnOpen { get; set; }
    }
}
