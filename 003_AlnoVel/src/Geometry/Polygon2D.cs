using AlnoVel.Geometry.Extensions;
using Speckle.DoubleNumerics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlnoVel.Geometry
{
    /// <summary>
    /// A base 2D shape class with an outer ring and inner rings.
    /// </summary>
    public class Polygon2D : IHasUserProperties
    {
        public List<Vector2> OuterRing { get; private set; }
        public List<List<Vector2>> InnerRings { get; private set; }
        public IDictionary<string, object> UserProperties { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        #region Ctors

        // Default constructor
        public Polygon2D()
        {
            OuterRing = new List<Vector2>();
            InnerRings = new List<List<Vector2>>();
        }

        // Constructor with initial outer ring and optional inner rings
        public Polygon2D(List<Vector2> outerRing, List<List<Vector2>> innerRings = null)
        {
            if (outerRing == null)
                throw new ArgumentNullException(nameof(outerRing));

            // The given list is stored without copying, so reversing or deduplicating rings here
            // changes the caller's list.
            OuterRing = outerRing;
            InnerRings = innerRings != null ? innerRings : new List<List<Vector2>>();
        }
        #endregion

        public List<List<Vector2>> GetRings()
        {
            // The outer ring is always at position 0, followed by the inner rings in order.
            var rings = new List<List<Vector2>>() { OuterRing };
            rings.AddRange(InnerRings);

            return rings;
        }

        public List<Vector2> GetPoints()
        {
            return GetRings().SelectMany(r => r).ToList();
        }

        // Method to remove duplicated points
        // Note -- should we consider only consecutive, or ensuring the polygon is closed? It depends how we eventually take points to faces
        public void RemoveDuplicatedPoints()
        {
            // Distinct removes every repeated point, not only consecutive ones, so a closing point
            // that repeats the first point is dropped as well.
            OuterRing = OuterRing.Distinct().ToList();
            InnerRings = InnerRings.Select(inner => inner.Distinct().ToList()).ToList();
        }

        /// <summary>
        /// Checks if the Polygon has consistent winding (outer vs inner)
        /// </summary>
        /// <returns></returns>
        public bool HasConsistentWinding(WindingOrder outerRingWinding = WindingOrder.CounterClockwise)
        {
            var outerWindingDir = GeometryHelper.CalculateWindingOrder(OuterRing.AsReadOnly());
            if (outerWindingDir != outerRingWinding)
                return false;

            foreach (var innerRing in InnerRings)
            {
                var innerWindingDir = GeometryHelper.CalculateWindingOrder(innerRing.AsReadOnly());
                // A collinear inner ring counts as inconsistent; the outer ring only has to equal
                // the requested winding.
                if(innerWindingDir == outerRingWinding || innerWindingDir == WindingOrder.Collinear)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rectifies windings if not consistent, user can set outer ring direction
        /// </summary>
        public void RectifyWindingOrder(WindingOrder outerRingWinding = WindingOrder.CounterClockwise)
        {
            if (HasConsistentWinding(outerRingWinding))
                return;

            //First process the outer ring
            var outerWindingDir = GeometryHelper.CalculateWindingOrder(OuterRing.AsReadOnly());
            if (outerWindingDir != outerRingWinding)
                OuterRing.Reverse();

            //Then process inner rings
            var counterWinding = outerRingWinding == WindingOrder.CounterClockwise
                ? WindingOrder.Clockwise
                : WindingOrder.CounterClockwise;

            // Collinear holes are also reversed here, since Collinear never equals the counter
            // winding, so they stay inconsistent after the call.
            foreach (var hole in InnerRings.Where(h => GeometryHelper.CalculateWindingOrder(h.AsReadOnly()) != counterWinding))
            {
                hole.Reverse();
            }
        }

        /// <summary>
        /// Triangulates the polygon if it is made of at least 3 vertices
        /// </summary>
        /// <returns></returns>
        public virtual List<int> Triangulate()
        {
            // Three points are required; a closed ring that repeats its first point as its last is
            // read without that closing point.
            if (OuterRing == null || OuterRing.Count < 3)
                return new List<int>();

            return Earcut2D.Triangulate(this);
        }

        public bool TryGetGeoJsonFeatureId(out string featureId)
        {
            featureId = string.Empty;
            if (this.TryGetUserProperty(PropertyNames.GeoJsonFeatureId, out string id))
            {
                featureId = id;
                return true;
            }
            return false;
        }

        public bool TryGetGeoJsonProperties(out Dictionary<string, object> properties)
        {
            properties = new Dictionary<string, object>();
            if (this.TryGetUserProperty(PropertyNames.GeoJsonProperties, out Dictionary<string, object> dict))
            {
                properties = dict;
                return true;
            }

            return false;
        }
    }
}
