// Stands in for the Office core interop assembly (Microsoft.Office.Core / office.dll): COM add-ins, command bars, language settings.
namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2, msoLanguageIDHelp = 3 }
    public interface COMAddIn
    {
        string Description { get; }
        string ProgId { get; }
        bool Connect { get; set; }
        object Object { get; set; }
    }
    public interface COMAddIns : System.Collections.IEnumerable
    {
        int Count { get; }
        COMAddIn Item(object Index);
    }
    public interface _CommandBars { bool GetPressedMso(string idMso); }
    public interface CommandBars : _CommandBars { }
    public interface LanguageSettings { int get_LanguageID(MsoAppLanguageID Id); }
}
