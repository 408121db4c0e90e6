/*
 * Directed edge between two units whose conversion factor is derived from Value_B and Value_C on
 * first read and then cached.
 */
using SMLite.Models;

namespace FennoNor.Utility.Converters.Units.Models
{
    public class UnitEdge : Belon
    {
        private Unit _idB;

        /// <summary>
        /// Hides the inherited IdB with a Unit-typed property and writes the same unit to the base
        /// member.
        /// </summary>
        public new Unit IdB
        {
            get => _idB;
            set => base.IdB = _idB = value;
        }

        private double? Ratio { get; set; }

        /// <summary>
        /// Computed once, so later changes to Value_B or Value_C are not reflected.
        /// </summary>
        public double GetRatio
        {
            get
            {
                if (Ratio == null)
                {
                    Ratio = MathOperation();
                }

                return Ratio.Value;
            }
        }

        /// <summary>
        /// For Value_B 1 or 2, a missing Value_C makes .Value throw.
        /// </summary>
        private double MathOperation()
        {
            switch (Value_B)
            {
                case 1:
                    return Value_C.Value;
                case 2:
                    return 1 / Value_C.Value;
            }

            return 0;
        }
    }
}
