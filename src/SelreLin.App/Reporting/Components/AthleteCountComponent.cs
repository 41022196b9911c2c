/*
 * Renders one small PDF text line: the localized label for the number competing, a colon, then the
 * count given to the constructor.
 */
using QuestPDF.Fluent;using QuestPDF.Infrastructure;using SelreLin.Localization.Properties;
namespace SelreLin.App.Reporting.Components;

public class AthleteCountComponent : IComponent
{
    private int count;

    public AthleteCountComponent(int count)
    {
        this.count = count;
    }

    public void Compose(IContainer container)
    {
        container.PaddingLeft(1).Text($"{R.NumbersCompeting.Get()}: {this.count}").FontSize(8);
    }
}
