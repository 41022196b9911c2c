using System.Linq;
using System.Windows;
using SelreLin.App.Properties;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ImportExport.Types;
using SelreLin.App.Business;
using CsvHelper;

namespace SelreLin.App.ImportExport
{
	/// <summary>
	/// Loads a seeding file
	/// </summary>
	public class SeedingImporter : ICsvImporter
	{
		private readonly EntityLayer _entityLayer;

		/// <summary>
		/// Initializes a new instance of the <see cref="SeedingImporter" /> class.
		/// </summary>
		/// <param name="entityLayer">The entity layer.</param>
		public SeedingImporter(EntityLayer entityLayer)
		{
			_entityLayer = entityLayer;
		}

		/// <summary>
		/// Every competitor's Seed is overwritten. A competitor with no row matching both first and
		/// last name exactly gets null. If several rows share a name, the first one wins.
		/// </summary>
		public void Import(CsvReader reader)
		{
			var seedings = IntermediateSeedingData.Import(reader);
			foreach (var competitor in _entityLayer.DataCompetitors)
			{
				var intermediateSeeding = seedings.FirstOrDefault(x => x.Firstname == competitor.Firstname && x.Lastname == competitor.Lastname);
				competitor.Seed = intermediateSeeding?.Seed;
			}
		}
	}
}
