/*
 * Node of the unit graph that holds a name and three edge lists filled by CacheManager. It finds
 * the conversion factor from another unit to itself by a depth-first search over those edges.
 * GetValue is the entry point: it multiplies the value by the factor built up edge by edge along
 * the first path found, and falls back to a reverse search when the forward one fails.
 */
using System;
using System.Collections.Generic;
using SMLite.Models;

namespace FennoNor.Utility.Converters.Units.Models
{
    public class Unit : Belon
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return "Name: " + (string.IsNullOrEmpty(Name) ? "" : Name) + " UlonId: " + ULongId;
        }

        /// <summary>
        /// Returns the factor f such that a value in fromUnit times f gives the value in this unit,
        /// or null when no path exists. path is never trimmed on backtrack, so it acts as a visited
        /// set and each unit is entered at most once per search; the first path found wins, not the
        /// shortest.
        /// </summary>
        private double? GetUnitRatio(Unit fromUnit, List<Unit> path = null, bool hardSearch = false)
        {
            if (fromUnit == this)
            {
                return 1;
            }

            if (path == null)
            {
                path = new List<Unit> {this};
            }
            else
            {
                if (path.Contains(this))
                {
                    return null;
                }

                path.Add(this);
            }

            // Units with the same number of MathExpression edges, at least two, are treated as
            // compounds and matched component by component in list order. This branch returns its
            // result, null included, without trying other edges or the reverse search.
            if (MathExpression.Count >= 2 && fromUnit.MathExpression.Count >= 2 &&
                MathExpression.Count == fromUnit.MathExpression.Count)
            {
                double? ratio = 1;
                for (var i = 0; i < MathExpression.Count; i++)
                {
                    var r = MathExpression[i].IdB.GetUnitRatio(fromUnit.MathExpression[i].IdB, path, false);
                    if (r != null)
                    {
                        var ff = fromUnit.MathExpression[i].GetRatio;
                        // Each component multiplies in the from-side edge factor times the factor
                        // between the paired components.
                        ratio *= ff * r;
                    }
                    else
                    {
                        ratio = null;
                        break;
                    }
                }

                return ratio;
            }
            else
            {
                // Derivative and MathExpression edges contribute 1/GetRatio and Antiderivative
                // edges contribute GetRatio. For example, a Derivative edge to fromUnit with
                // GetRatio 1000 gives 0.001, so GetValue turns 5 into 0.005. Factors along a
                // longer path multiply.
                foreach (var edge in Derivatives)
                {
                    if (!path.Contains(edge.IdB))
                    {
                        if (edge.IdB == fromUnit)
                        {
                            return 1 / edge.GetRatio;
                        }
                        else
                        {
                            var r = edge.IdB.GetUnitRatio(fromUnit, path, false);
                            if (r != null)
                            {
                                var ff = 1 / edge.GetRatio;
                                return ff * r;
                            }
                        }
                    }
                }

                foreach (var edge in Antiderivatives)
                {
                    if (!path.Contains(edge.IdB))
                    {
                        if (edge.IdB == fromUnit)
                        {
                            return edge.GetRatio;
                        }
                        else
                        {
                            var r = edge.IdB.GetUnitRatio(fromUnit, path, false);
                            if (r != null)
                            {
                                var ff = edge.GetRatio;
                                return ff * r;
                            }
                        }
                    }
                }

                foreach (var edge in MathExpression)
                {
                    if (!path.Contains(edge.IdB))
                    {
                        if (edge.IdB == fromUnit)
                        {
                            return 1 / edge.GetRatio;
                        }
                        else
                        {
                            var r = edge.IdB.GetUnitRatio(fromUnit, path, false);
                            if (r != null)
                            {
                                var ff = 1 / edge.GetRatio;
                                return ff * r;
                            }
                        }
                    }
                }
            }

            // Falls back to searching from fromUnit towards this with a fresh path, since this and
            // the units visited above are in path; that search's factor is inverted.
            if (hardSearch)
            {
                // A null reverse result stays null through the lifted division.
                return 1 / fromUnit.GetUnitRatio(this, null, false);
            }
            
            return null;
        }

        /// <summary>
        /// Starts the search with a fresh path and the reverse fallback enabled.
        /// </summary>
        public double? GetValue(Unit fromUnit, double value)
        {
            var ratio = GetUnitRatio(fromUnit, null, true);
            if (ratio != null)
            {
                return ratio * value;
            }

            return null;
        }

        /// <summary>
        /// Filled from level 1901 links: Derivatives and Antiderivatives receive the two directions
        /// of each link, depending on its route.
        /// </summary>
        public List<UnitEdge> Derivatives { get; } = new List<UnitEdge>();
        public List<UnitEdge> Antiderivatives { get; } = new List<UnitEdge>();
        /// <summary>
        /// Filled from level 1902 links in response order, which the compound matching relies on.
        /// </summary>
        public List<UnitEdge> MathExpression { get; } = new List<UnitEdge>();
        /// <summary>
        /// Every edge of this unit keyed by link id, used by CacheManager to skip links already
        /// stored.
        /// </summary>
        public Dictionary<ulong, UnitEdge> AllEdges { get; } = new Dictionary<ulong, UnitEdge>();
    }
}
