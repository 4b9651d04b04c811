/*
 * Two fixed name lists for glider data, one of glider type names and one of competition class
 * names, held as static string arrays that any caller can read.
 */
namespace NanoConfig.Core
{
    public static class Constants
    {
        public static readonly string[] GliderTypes = new string[] {
            "Antares 20E", "ASG 29", "ASH 25", "ASH 31", "ASK 21", "ASW 20", "ASW 24", "ASW 27", "ASW 28",
            "Arcus", "DG-300", "DG-800", "DG-1000", "Discus", "Discus 2", "Duo Discus", "EB 28", "JS1",
            "LAK-17", "LS 4", "LS 6", "LS 8", "Nimbus 4", "Pegase", "Std. Cirrus", "Ventus 2", "Ventus 3" };

        public static readonly string[] GliderClasses = new string[] {
            "Club", "Standard", "15-Meter", "18-Meter", "20-Meter Two-Seater", "Open", "World" };
    }
}
