/*
 * Holds one nationality's gold, silver and bronze counts, with the total computed on each read.
 */
namespace CompetitionManager.Data
{
    public class NationMedalsDto
    {
        public string Nationality { get; set; } = string.Empty;
        public int Gold { get; set; }
        public int Silver { get; set; }
        public int Bronze { get; set; }

        public int Total => Gold + Silver + Bronze;
    }
}
