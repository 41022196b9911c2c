/*
 * Holds a competition's optional name and start time, set through either constructor or the public
 * properties.
 */
namespace SelreLin.Core.ImportExport.Types
{
    public class IntermediateCompetition
    {
        public IntermediateCompetition() { }
        public IntermediateCompetition(string name, DateTime? startTime)
        {
            Name = name;
            StartTime = startTime;
        }

        public string? Name { get; set; }
        public DateTime? StartTime { get; set; }
    }
}
