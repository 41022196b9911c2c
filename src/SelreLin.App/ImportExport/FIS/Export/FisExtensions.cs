/*
 * Two predicates that sort FisDiscipline values into two fixed sets.
 */
namespace SelreLin.App.ImportExport.FIS.Export
{
    public static class FisExtensions
    {
        /// <summary>
        /// Returns true only for the nine listed codes, and every other value falls to false.
        /// </summary>
        public static bool IsDisciplineCombined(this FisDiscipline discipline) => discipline switch
        {
            FisDiscipline.JCB or FisDiscipline.NB or FisDiscipline.NBC or FisDiscipline.NBS or FisDiscipline.NH or FisDiscipline.NHC or FisDiscipline.NHS or FisDiscipline.NC or FisDiscipline.MTS => true,
            _ => false
        };

        /// <summary>
        /// Returns true only for the five listed codes. The two sets share no member, so no
        /// discipline is both here.
        /// </summary>
        public static bool IsDisciplineTeam(this FisDiscipline discipline) => discipline switch
        {
            FisDiscipline.TC or FisDiscipline.TL or FisDiscipline.JT or FisDiscipline.CT or FisDiscipline.TM => true,
            _ => false
        };
    }
}
