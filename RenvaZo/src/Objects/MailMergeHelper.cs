/*
 * Loads a CSV file into a DataTable through GenericParsing. On success parseError is null and the
 * table is returned. On any exception the message is logged and copied into parseError, and the
 * result is null.
 */
using System;
using System.Data;
using GenericParsing;

namespace RenvaZo.Objects
{
  public static class MailMergeHelper
  {
    private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("RenvaZo.MailMergeHelper");

    public static DataTable ParseCSV(string fileName, bool useFirstRowAsHeader, bool skipEmptyRows, out string parseError)
    {
      DataTable csvData = null;
      using (Log.VerboseCall())
      {
        try
        {
          using (GenericParserAdapter parser = new GenericParserAdapter(fileName))
          {
            parser.FirstRowHasHeader = useFirstRowAsHeader;
            parser.SkipEmptyRows = skipEmptyRows;
            csvData = parser.GetDataTable();
            parseError = null;
          }
        }
        catch (Exception ex)
        {
          Log.Error(ex);
          parseError = ex.Message;
        }
      }
      return csvData;
    }
  }
}
