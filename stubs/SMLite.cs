// Stand-in for the SMLite package, which can't be had here: only the members that FennoNor.Utility
// calls, written from its callers.
namespace SMLite.Models
{
    /// <summary>
    /// Base of a knowledge-base entry: its own id, both ends and two values.
    /// </summary>
    public class Belon
    {
        public ulong ULongId { get; set; }
        public Belon IdA { get; set; }
        public Belon IdB { get; set; }
        public int? Value_B { get; set; }
        public double? Value_C { get; set; }
    }

    /// <summary>
    /// Packs a library number into the top 16 bits of an id and takes it back out.
    /// </summary>
    public static class LibId
    {
        private const int LibShift = 48;

        public static ulong GetULongId(ushort lib, ulong id)
        {
            return ((ulong) lib << LibShift) | (id & ((1UL << LibShift) - 1));
        }

        public static ushort ExtractLibFromULongId(ulong ulongId)
        {
            return (ushort) (ulongId >> LibShift);
        }
    }
}
