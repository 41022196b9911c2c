/*
 * Writes start times of combined competitors as semicolon-separated lines for a start clock.
 * Entries come either from computed competitors or from laps. Only entries with gate, bib and
 * start time all set are kept, ordered by the computed order. When splitting by lane, the path is
 * a directory and one file is written per gate; otherwise a single file is written to the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.ImportExport;

namespace SelreLin.App.ImportExport;

public class StartClockExporter : IFileExporter
{
    private readonly List<Entry> _entries;
    private readonly bool _splitByLane;

    public StartClockExporter(IEnumerable<CompetitorComputed> competitors, bool splitByLane)
    {
        _entries = competitors
            .Where(x => x.Model is { IsCombinedCompetitor: true, CombinedBib: not null, CombinedStartTime: not null, CombinedGate: not null })
            .OrderBy(x => x.CcOrder)
            .Select(x => new Entry
            {
                Gate = x.Model.CombinedGate!.Value,
                Bib = x.Model.CombinedBib!.Value,
                StartTime = x.Model.CombinedStartTime!.Value,
            })
            .ToList();
        _splitByLane = splitByLane;
    }

    public bool UseDirectory => _splitByLane;

    public StartClockExporter(ComputeContext compute, IEnumerable<Lap> laps, bool splitByLane)
    {
        _entries = laps
            .Where(x => x.Competitor.IsCombinedCompetitor && x is { Bib: not null, StartTime: not null, Gate: not null })
            .OrderBy(x => compute[x].Order)
            .Select(x => new Entry
            {
                Gate = x.Gate!.Value,
                Bib = x.Bib!.Value,
                StartTime = x.StartTime!.Value,
            })
            .ToList();
        _splitByLane = splitByLane;
    }

    public void Export(string path)
    {
        if (_splitByLane)
        {
            // Gates are written in order of their first appearance. Each file is named
            // start_<yyyyMMdd_HHmm>_<gate>, and an export within the same minute overwrites
            // earlier files because append is false.
            foreach (var gr in _entries.GroupBy(x => x.Gate))
            {
                var date = DateTime.Now.ToString("yyyyMMdd_HHmm", System.Globalization.CultureInfo.InvariantCulture);
                using var writer = new StreamWriter(Path.Join(path, $"start_{date}_{gr.Key}"), false, Encoding.UTF8);
                WriteEntries(writer, gr);
            }
        }
        else
        {
            using var writer = new StreamWriter(path, false, Encoding.UTF8);
            WriteEntries(writer, _entries);
        }
    }

    private void WriteEntries(StreamWriter writer, IEnumerable<Entry> entries)
    {
        foreach (var entry in entries)
        {
            WriteEntry(writer, entry);
        }
    }

    private void WriteEntry(StreamWriter writer, Entry entry)
    {
        // Example: bib 7 at 09:30:00 on gate 2 becomes "   7;09:30:00;2;". The empty last field
        // gives the trailing semicolon, and lines always end with CRLF whatever the platform.
        var bib = entry.Bib.ToString().PadLeft(4);
        var clockTime = entry.StartTime.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        var gate = entry.Gate.ToString();
        writer.Write(string.Join(";", bib, clockTime, gate, "") + "\r\n");
    }

    private class Entry
    {
        public required int Gate { get; init; }
        public required int Bib { get; init; }
        public required TimeOnly StartTime { get; init; }
    }
}
