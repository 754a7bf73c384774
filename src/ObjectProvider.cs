/*
 * Supplies values through IValueProvider<T>. The generic base builds a T through a non-public
 * parameterless constructor found by reflection. The UnitProvider subclasses instead override
 * Value to return newly built data elements with fixed defaults. Each read of Value in the types
 * here creates a new object, so callers never get the same instance twice.
 */
using System;
using System.Reflection;
using Agilent.Cdf.Api.UI;

namespace Agilent.SS.Framework
{
    [Obfuscation(Exclude = true)]
    public class ObjectProvider<T> : IValueProvider<T>
    {
        /// <summary>
        /// Only non-public instance constructors with no parameters are looked up. A type whose
        /// parameterless constructor is public, a value type, or a type without such a constructor
        /// yields default(T), which is null for classes.
        /// </summary>
        public virtual T Value
        {
            get
            {
                T retValue = default(T);
                Type t = typeof(T);
                ConstructorInfo info = t.GetConstructor(
                    BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[0], null);
                if (info != null && t.IsClass)
                    retValue = (T)info.Invoke(null);
                return retValue;
            }
        }
    }

    public class UnitProvider : ObjectProvider<DataElement>
    { }

    public class FrequencyUnit : UnitProvider
    {
        public override DataElement Value
        {
            get
            {
                return new FrequencyDataElement(0d, AccuracyFactory.Fixed(0));
            }
        }
    }

    public class SampleUnit : UnitProvider
    {
        public override DataElement Value
        {
            get
            {
                return new SamplesDataElement(0d, AccuracyFactory.Fixed(0));
            }
        }
    }

    public class MarkerRangeUnit : UnitProvider
    {
        public override DataElement Value
        {
            get
            {
                // The outer element starts at 0 and holds two nested elements, one starting at
                // each IQ limit. Both nested elements get the lower IQ limit and the power maximum
                // as their last two arguments.
                const int MARKER_IQ_LIMIT_MAX = 32767;
                const int MARKER_IQ_LIMIT_MIN = -32768;
                const int MARKER_POWER_LIMIT_MAX = 46340;
                return new MarkerLimitDataElement(0, AccuracyFactory.Fixed(1), AccuracyFactory.Fixed(1),
                   new MarkerLimitDataElement(MARKER_IQ_LIMIT_MIN, AccuracyFactory.Fixed(1), AccuracyFactory.Fixed(1), MARKER_IQ_LIMIT_MIN, MARKER_POWER_LIMIT_MAX),
                   new MarkerLimitDataElement(MARKER_IQ_LIMIT_MAX, AccuracyFactory.Fixed(1), AccuracyFactory.Fixed(1), MARKER_IQ_LIMIT_MIN, MARKER_POWER_LIMIT_MAX)
               );
            }
        }
    }
    public class DbmUnit : UnitProvider
    {
        public override DataElement Value
        {
            get
            {
                return new DbDbmDataElement(0d, DbDbmUnitEnum.dBm, AccuracyFactory.Fixed(0));
            }
        }
    }
}
