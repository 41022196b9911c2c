/*
 * Contracts for CSV import and export and for plain file export. The default members let
 * implementers override configuration, delimiter, encoding or directory use only when they need
 * to.
 */
using System.Text;
using CsvHelper;

namespace SelreLin.Core.ImportExport;

public interface ICsvImporter
{
    void Configure(FileConfiguration configuration) { }
    void Import(CsvReader reader);
}

public interface ICsvExporter
{
    ValueDelimiter? DefaultDelimiter => null;
    Encoding? DefaultEncoding => null;
    void Configure(FileConfiguration configuration) { }
    void Export(CsvWriter writer);
}

public interface IFileExporter
{
    bool UseDirectory => false;
    void Export(string path);
}
