using SelreLin.Core.Properties;
using SelreLin.Core.ViewModel;
using SelreLin.Lib;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using Serilog;

namespace SelreLin.Core.Reporting;

public static class ReportCreator
{
    /// <summary>
    /// Create a pdf document from the report.
    /// </summary>
    /// <param name="document">Document to create pdf from.</param>
    /// <param name="filename">Filename without the *.pdf extension. Invalid characters are replaced with spaces.</param>
    public static void CreateDocument( ReportDocument document, string filename )
    {
        CreateAndOpenPdf( document, filename );
    }

    private static void CreateAndOpenPdf( ReportDocument document, string filename )
    {
        try
        {
            // Each invalid file name or path character becomes a space; for example, "A/B:C" gives
            // "A B C".
            filename = ( new string( Path.GetInvalidFileNameChars() ) + new string( Path.GetInvalidPathChars() ) )
                .Aggregate( filename, ( current, c ) => current.Replace( c.ToString(), " " ) );

            string filePath;

            // A new Guid folder per report keeps a same-named pdf that is still open in a viewer
            // from blocking the next one.
            var tempFolder = Path.Combine( Path.GetTempPath(), "K-Jump", Guid.NewGuid().ToString() );

            filePath = Path.Combine( tempFolder, filename + ".pdf" );

            Directory.CreateDirectory( tempFolder );

            document.GeneratePdf( filePath );
            ProcessUtil.Open( filePath );
        }
        catch ( IOException ex )
        {
            // Only IOException is handled here. Other errors reach the caller.
            Log.Error( ex, "Create report" );
            Common.ShowErrorDialog( R.MsgFileUsedError.Get() );
        }
    }
}
