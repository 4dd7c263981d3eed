using System.Collections.Generic;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;

namespace PrivoRia
{
    internal static partial class OutlookUtility
    {
        /// <summary>
        /// The addresses of the hyperlinks in the Word editor of a compose window or inline
        /// response, in document order. Links without an address (jumps to a place in the
        /// document) are skipped. A missing editor or a failure gives an empty list, never null.
        /// </summary>
        internal static List<string> GetHyperlinksFromInspectorUsingWord(Word.Document wordDoc)
        {
            using (Log.VerboseCall())
            {
                List<string> hyperlinks = new List<string>();

                if (wordDoc == null)
                {
                    Log.Error("WordEditor not found.");
                    return hyperlinks;
                }

                Word.Hyperlinks links = null;
                try
                {
                    links = wordDoc.Hyperlinks;
                    foreach (Word.Hyperlink link in links)
                    {
                        try
                        {
                            string address = link.Address;
                            if (!string.IsNullOrEmpty(address))
                            {
                                hyperlinks.Add(address);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(link);
                        }
                    }

                    Log.VerboseFormat("{0} hyperlinks found", hyperlinks.Count);
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    if (links != null)
                    {
                        Marshal.ReleaseComObject(links);
                    }
                }

                return hyperlinks;
            }
        }
    }
}
