/*
 * Renders a table footer: a thin horizontal rule, then a table holding the localized athlete-count
 * label and the count given to the constructor.
 */
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Components;

public class AthleteCountComponent: IComponent
{
	private readonly int _count;

	public AthleteCountComponent(int count)
	{
		_count = count;
	}

	public void Compose(IContainer container)
	{
		container.Column(column =>
		{
			column.Item().PaddingVertical( 2 ).LineHorizontal( 0.5f );
			column.Item()
				.Table(table =>
				       {
					       table.ColumnsDefinition(columns =>
					                               {
						                               // Only one 25-point column is defined, and the label
						                               // and count cells fill it in turn.
						                               columns.Const( 25 );
					                               });

					       table.Cell().Text( R.AmountOfAthletes.Get() );
					       table.Cell().Text( _count.ToStringTruncated() );
				       });
		});
	}
}
