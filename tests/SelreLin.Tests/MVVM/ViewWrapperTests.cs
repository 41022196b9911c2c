/*
 * Checks that SearchableViewWrapper shows the source items sorted by bib and filtered by name or
 * bib text. The view follows source changes until Detach.
 */
using System.Collections.ObjectModel;
using SelreLin.MVVM;

namespace SelreLin.Tests.MVVM;

public class ViewWrapperTests
{
    private sealed record Athlete(string Name, int Bib);

    [Fact]
    public void SearchableViewWrapper_KeepsTheSortedItemsThatMatchTheQuery()
    {
        var source = new ObservableCollection<Athlete> { new("Nora", 3), new("Anna", 2), new("Bert", 1) };
        var wrapper = new SearchableViewWrapper<Athlete>(source, x => x.Bib, x => x.Name, x => x.Bib.ToString());

        // Matching ignores case: "NA" finds Anna, while Nora and Bert do not contain it.
        wrapper.SearchQuery = "NA";
        Assert.Equal(["Anna"], wrapper.ViewItems.Select(x => x.Name));

        source.Add(new Athlete("Hannah", 0));
        // Hannah matches and has bib 0, so she sorts first.
        Assert.Equal(["Hannah", "Anna"], wrapper.ViewItems.Select(x => x.Name));

        wrapper.SearchQuery = "";
        Assert.Equal(["Hannah", "Bert", "Anna", "Nora"], wrapper.ViewItems.Select(x => x.Name));

        // After Detach, a new source item no longer reaches the view.
        wrapper.Detach();
        source.Add(new Athlete("Zoe", 9));
        Assert.Equal(4, wrapper.View.Count);
    }
}
