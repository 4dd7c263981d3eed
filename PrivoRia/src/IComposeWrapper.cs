/*
 * Adds three read-write string properties, BccOld, CcOld and ToOld, to IItemWrapper.
 */
using Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    internal interface IComposeWrapper : IItemWrapper
    {
        string BccOld { get; set; }
        string CcOld {  get; set; }
        string ToOld {  get; set; } 
    }
}
