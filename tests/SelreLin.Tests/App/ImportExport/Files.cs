using System.Reflection;
using System.Text;
using CsvHelper;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.ViewModel;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;

namespace SelreLin.Tests.App.ImportExport;

/// <summary>Runs importers and exporters on a temp file the way ImportExportDialog does, without its dialogs.</summary>
public sealed class Files : IDisposable
{
    /// <summary>
    /// Each instance gets its own temp directory; Dispose deletes it together with its contents.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("kjump-io-").FullName;

    public string Path(string name) => System.IO.Path.Combine(_dir, name);

    public string Export(ICsvExporter exporter, string name = "out.csv")
    {
        // Falls back to a comma and UTF-8 where the exporter sets no default; Configure may still
        // change them.
        var configuration = new FileConfiguration(exporter.DefaultDelimiter ?? ValueDelimiter.Comma, exporter.DefaultEncoding ?? Encoding.UTF8);
        exporter.Configure(configuration);
        // Overwrites any earlier file of the same name, using the configured encoding.
        using (var sw = new StreamWriter(Path(name), false, configuration.Encoding))
        using (var writer = new CsvWriter(sw, configuration, false))
            exporter.Export(writer);
        return Path(name);
    }

    public void Import(ICsvImporter importer, string path)
    {
        // Builds the configuration from the file itself before the importer adjusts it.
        var configuration = new FileConfiguration(path);
        importer.Configure(configuration);
        // The reader is opened only after Configure, so it uses the encoding the importer settled
        // on.
        using var sr = new StreamReader(path, configuration.Encoding);
        using var reader = new CsvReader(sr, configuration, false);
        importer.Import(reader);
    }

    public string Write(string name, string text)
    {
        File.WriteAllText(Path(name), text);
        return Path(name);
    }

    /// <summary>A resolver that records the conflicts it is shown and takes the new values.</summary>
    public static ConflictsResolver Resolver(List<ConflictsResolver.Conflict>? shown = null) =>
        new(conflicts => { shown?.AddRange(conflicts); return true; });

    /// <summary>Sets EntityRepository.Instance, where the exporters find the view models, on this layer until disposed
    /// (without property listeners: they need the Windows desktop).</summary>
    public static IDisposable Repository(EntityLayer layer, ComputeContext compute)
    {
        var instance = typeof(EntityRepository).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!;
        // Uses the same non-public constructor arguments as EntityDialogTests: the layer and
        // compute context, then the flags that leave out property listeners.
        instance.SetValue(null, typeof(EntityRepository).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single().Invoke([layer, compute, true, false]));
        // Dispose sets the instance to null; it does not restore any previous instance.
        return new Reset(() => instance.SetValue(null, null));
    }

    private sealed class Reset(Action reset) : IDisposable
    {
        public void Dispose() => reset();
    }

    public void Dispose() => Directory.Delete(_dir, true);
}
