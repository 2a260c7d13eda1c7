/*
 * Classifies IFC entity class names into barrier, opening and spatial volume categories. Each
 * group is a dictionary from an exact, case-sensitive entity name to a resolver that takes an
 * optional subtype string. Only the slab and covering resolvers read the subtype, through two
 * upper-case lookup tables, and every other entry ignores it. The TryGet methods report only
 * whether the entity name is known, so a known slab with an unrecognised subtype still returns
 * true with Unknown. The Classified properties list the names each group accepts.
 */
using System;
using System.Collections.Generic;

namespace AlnoVel.Models.IndoorSimulation
{
    public static class IfcCategoryMapper
    {
        /// <summary>
        /// Computed from the dictionaries on each access, so each one lists exactly the names its
        /// matching TryGet method accepts.
        /// </summary>
        public static IEnumerable<string> ClassifiedBarriers => BarrierResolvers.Keys;
        public static IEnumerable<string> ClassifiedOpenings => OpeningResolvers.Keys;
        public static IEnumerable<string> ClassifiedSpatialVolumes => SpatialVolumeResolvers.Keys;

        /// <summary>
        /// These lambdas call ResolveSlabType and ResolveCoveringType, whose tables are declared
        /// further down. That works because the lambdas run only when invoked, after all static
        /// initializers have finished.
        /// </summary>
        private static readonly Dictionary<string, Func<string, BarrierCategory>> BarrierResolvers =
            new Dictionary<string, Func<string, BarrierCategory>>()
            {
                { "IfcWall", subtype => BarrierCategory.Wall },
                { "IfcWallStandardCase", _ => BarrierCategory.Wall },
                { "IfcSlab", subtype => ResolveSlabType(subtype) },
                { "IfcSlabStandardCase", subtype => ResolveSlabType(subtype) },
                { "IfcRoof", _ => BarrierCategory.Roof },
                { "IfcRoofStandardCase", subtype => BarrierCategory.Roof },
                { "IfcCovering", subtype => ResolveCoveringType(subtype) },
                { "IfcMember", _ => BarrierCategory.Generic },
                { "IfcColumn", _ => BarrierCategory.Column },
                { "IfcColumnStandardCase", _ => BarrierCategory.Column },
                { "IfcBeam", _ => BarrierCategory.Beam },
                { "IfcBeamStandardCase", _ => BarrierCategory.Beam },
                { "IfcFurniture", _ => BarrierCategory.Furniture },
                { "IfcStair", _ => BarrierCategory.Generic },
                { "IfcSystemFurnitureElement", _ => BarrierCategory.Furniture },
            };

        /// <summary>
        /// The entity name must not be null, because Dictionary lookups throw ArgumentNullException
        /// on a null key. For example, "IfcSlab" with subtype "ROOF" gives true and Roof, with a
        /// null subtype gives true and Unknown, and "IfcWindow" gives false and Undefined because
        /// it is in the opening table.
        /// </summary>
        public static bool TryGetBarrierCategory(string ifcEntityName, out BarrierCategory category, string subtype = null)
        {
            category = BarrierCategory.Undefined;
            if(BarrierResolvers.TryGetValue(ifcEntityName, out var categoryFunc))
            {
                category = categoryFunc.Invoke(subtype);
                return true;
            }
            return false;
        }

        private static readonly Dictionary<string, Func<string, OpeningCategory>> OpeningResolvers =
            new Dictionary<string, Func<string, OpeningCategory>>()
            {
                { "IfcWindow", _ => OpeningCategory.Window },
                { "IfcWindowStandardCase", _ => OpeningCategory.Window },
                { "IfcDoor", _ => OpeningCategory.Door },
                { "IfcDoorStandardCase", _ => OpeningCategory.Door },
                { "IfcCurtainWall", _ => OpeningCategory.Generic },
                { "IfcRailing", _ => OpeningCategory.Generic },
                { "IfcOpeningElement", _ => OpeningCategory.Void },
            };

        /// <summary>
        /// The subtype is accepted to keep the signature uniform, but no opening resolver reads it;
        /// "IfcOpeningElement" maps to Void and "IfcCurtainWall" to Generic.
        /// </summary>
        public static bool TryGetOpeningCategory(string ifcEntityName, out OpeningCategory category, string subtype = null)
        {
            category = OpeningCategory.Undefined;
            if (OpeningResolvers.TryGetValue(ifcEntityName, out var categoryFunc))
            {
                category = categoryFunc(subtype);
                return true;
            }
            return false;
        }

        private static readonly Dictionary<string, Func<string, SpatialVolumeCategory>> SpatialVolumeResolvers =
            new Dictionary<string, Func<string, SpatialVolumeCategory>>()
            {
                { "IfcRoom", _ => SpatialVolumeCategory.Room},
                { "IfcBuildingStorey", _ => SpatialVolumeCategory.Storey},
                { "IfcSpace", _ => SpatialVolumeCategory.Space},

            };

        /// <summary>
        /// Follows the same pattern as the other lookups; none of these names appears in the
        /// barrier or opening tables, so any name resolves in at most one group.
        /// </summary>
        public static bool TryGetSpatialVolumeCategory(string ifcEntityName, out SpatialVolumeCategory category, string subtype = null)
        {
            category = SpatialVolumeCategory.Undefined;
            if (SpatialVolumeResolvers.TryGetValue(ifcEntityName, out var categoryFunc))
            {
                category = categoryFunc(subtype);
                return true;
            }
            return false;
        }

        #region Slab and Covering subtypes

        /// <summary>
        /// Subtype keys are upper case and compared case-sensitively, so "floor" falls through to
        /// Unknown. A base slab, which bounds the space from below, maps to Floor.
        /// </summary>
        private static readonly Dictionary<string, BarrierCategory> SlabTypeMapping = new Dictionary<string, BarrierCategory>
        {
            { "BASESLAB", BarrierCategory.Floor },
            { "FLOOR", BarrierCategory.Floor },
            { "LANDING", BarrierCategory.Generic },
            { "ROOF", BarrierCategory.Roof },
        };

        private static BarrierCategory ResolveSlabType(string slabSubtype)
        {
            // Null is checked first because a null key would make TryGetValue throw. Both null and
            // unlisted subtypes end as Unknown, so "LANDING" gives Generic while "landing" gives
            // Unknown.
            if (slabSubtype != null && SlabTypeMapping.TryGetValue(slabSubtype, out var barrierType))
            {
                return barrierType;
            }
            return BarrierCategory.Unknown;
        }

        /// <summary>
        /// Covering subtypes differ from slab ones: CEILING maps to Ceiling only here, while
        /// BASESLAB and LANDING are listed only for slabs.
        /// </summary>
        private static readonly Dictionary<string, BarrierCategory> CoveringTypeMapping = new Dictionary<string, BarrierCategory>
        {
            { "CEILING", BarrierCategory.Ceiling },
            { "FLOOR", BarrierCategory.Floor },
            { "ROOF", BarrierCategory.Roof },
        };

        private static BarrierCategory ResolveCoveringType(string coveringSubtype)
        {
            if (coveringSubtype != null && CoveringTypeMapping.TryGetValue(coveringSubtype, out var barrierType))
            {
                return barrierType;
            }
            return BarrierCategory.Unknown;
        }

        #endregion
    }
}
