/*
 * Describes how an effect chooses its targets: a main target and targeting type, narrowed by a
 * position filter and two type filters, each type filter with an integer argument. ValueEqual
 * checks all seven fields for equality, StringDiff reports the differing ones as text, and
 * NullObject supplies the placeholder setting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cards.Model
{
    [Serializable]
    public class Targeting
    {
        public MainTarget mainTarget;
        public TargetingType targetType;
        public TargetPositionFilter positionFilter;
        public TargetTypeFilter typeFilter;
        public int typeFilterData;
        public TargetTypeFilter additionalTypeFilter;
        public int additionalTypeFilterData;

        /// <summary>
        /// Only mainTarget and targetType are required; the rest default to no narrowing, meaning
        /// all positions, no type filters and zero data.
        /// </summary>
        public Targeting(MainTarget mainTarget, TargetingType targetType,
            TargetPositionFilter positionFilter = TargetPositionFilter.All, TargetTypeFilter typeFilter = TargetTypeFilter.None, int typeFilterData = 0,
            TargetTypeFilter additionalTypeFilter = TargetTypeFilter.None, int additionalTypeFilterData = 0)
        {
            this.mainTarget = mainTarget;
            this.targetType = targetType;

            this.positionFilter = positionFilter;
            this.typeFilter = typeFilter;
            this.typeFilterData = typeFilterData;

            this.additionalTypeFilter = additionalTypeFilter;
            this.additionalTypeFilterData = additionalTypeFilterData;
        }

        /// <summary>
        /// Every field must match; two nulls are equal and a single null is unequal.
        /// </summary>
        public static bool ValueEqual(Targeting targeting1, Targeting targeting2)
        {
            if (targeting1 == null && targeting2 == null)
                return true;
            if (targeting1 == null || targeting2 == null)
                return false;

            if (targeting1.mainTarget != targeting2.mainTarget)
                return false;

            if (targeting2.targetType != targeting1.targetType)
                return false;

            if (targeting2.positionFilter != targeting1.positionFilter)
                return false;

            if (targeting2.typeFilter != targeting1.typeFilter)
                return false;

            if (targeting2.typeFilterData != targeting1.typeFilterData)
                return false;

            if (targeting2.additionalTypeFilter != targeting1.additionalTypeFilter)
                return false;

            if (targeting2.additionalTypeFilterData != targeting1.additionalTypeFilterData)
                return false;

            return true;
        }

        /// <summary>
        /// Lists each differing field as 'field':'value1&lt;separator&gt;value2', joined by commas
        /// in field order, and returns an empty string when all match or both are null.
        /// typeFilterData 1 vs 2 with separator '/' gives 'typeFilterData':'1/2', and a single null
        /// side gives the 'diff' entry instead.
        /// </summary>
        public static string StringDiff(Targeting targeting1, Targeting targeting2, string separator)
        {
            if (targeting1 == null && targeting2 == null)
                return string.Empty;
            if (targeting1 == null)
                return "'diff':'null" + separator + "notnull'";
            if (targeting2 == null)
                return "'diff':'notnull" + separator + "null'";

            List<string> strList = new List<string>();
            if (targeting1.mainTarget != targeting2.mainTarget)
                strList.Add("'mainTarget':'" + targeting1.mainTarget.ToString() + separator + targeting2.mainTarget.ToString() + "'");

            if (targeting2.targetType != targeting1.targetType)
                strList.Add("'targetType':'" + targeting1.targetType.ToString() + separator + targeting2.targetType.ToString() + "'");

            if (targeting2.positionFilter != targeting1.positionFilter)
                strList.Add("'positionFilter':'" + targeting1.positionFilter.ToString() + separator + targeting2.positionFilter.ToString() + "'");

            if (targeting2.typeFilter != targeting1.typeFilter)
                strList.Add("'typeFilter':'" + targeting1.typeFilter.ToString() + separator + targeting2.typeFilter.ToString() + "'");

            if (targeting2.typeFilterData != targeting1.typeFilterData)
                strList.Add("'typeFilterData':'" + targeting1.typeFilterData.ToString() + separator + targeting2.typeFilterData.ToString() + "'");

            if (targeting2.additionalTypeFilter != targeting1.additionalTypeFilter)
                strList.Add("'additionalTypeFilter':'" + targeting1.additionalTypeFilter.ToString() + separator + targeting2.additionalTypeFilter.ToString() + "'");

            if (targeting2.additionalTypeFilterData != targeting1.additionalTypeFilterData)
                strList.Add("'additionalTypeFilterData':'" + targeting1.additionalTypeFilterData.ToString() + separator + targeting2.additionalTypeFilterData.ToString() + "'");

            return string.Join(",", strList.ToArray());
        }

        /// <summary>
        /// A new instance is built on each get, so changing one returned value does not affect
        /// later ones. Its mainTarget None is the value SpellInfo.DeepCopyFromBasicBalance treats
        /// as no value-multiplication targeting.
        /// </summary>
        public static Targeting NullObject
        {
            get
            {
                return new Targeting(MainTarget.None, TargetingType.Any, TargetPositionFilter.All, TargetTypeFilter.None, 0, TargetTypeFilter.None, 0);
            }
        }
    }
}
