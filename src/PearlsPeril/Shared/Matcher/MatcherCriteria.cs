/*
 * Criteria are plain holders of optional comparison operations. Each strategy reads only the
 * operation it needs, so a criteria object must carry that operation. Operations convert their
 * stored object values at evaluation time and throw CriteriaOperationInvalidValueException for
 * null or inconsistent values.
 */
using System;

namespace PearlsPeril.Shared.Matcher
{
    public class MatcherCriteria
    {
        public EqualsToOperation equalsTo;
        public GreaterThanOrEqualOperation greaterThanOrEqual;
        public LessThanOrEqualOperation lessThanOrEqual;
        public BetweenOperation between;
        public CustomValueOperation custom;
    }

    public abstract class SingleValueOperation
    {
        public object value;

        /// <summary>
        /// Without this check, Convert would turn null into 0 or false and the comparison would
        /// quietly run against that.
        /// </summary>
        protected void ValidateNullValue()
        {
            if (value == null)
            {
                throw new CriteriaOperationInvalidValueException("Value cannot be null");
            }
        }
    }

    public class EqualsToOperation : SingleValueOperation
    {
        public bool Evaluate(bool valueToCompare)
        {
            ValidateNullValue();
            // Convert.ToBoolean also accepts strings such as "true" or "False", and numbers, where
            // any non-zero value means true.
            return Convert.ToBoolean(value) == valueToCompare;
        }

        public bool Evaluate(int valueToCompare)
        {
            ValidateNullValue();
            // Convert.ToInt32 rounds fractional values to the nearest even integer on ties, so 2.5
            // compares as 2.
            return Convert.ToInt32(value) == valueToCompare;
        }

        public bool Evaluate(long valueToCompare)
        {
            ValidateNullValue();
            return Convert.ToInt64(value) == valueToCompare;
        }
    }

    public class GreaterThanOrEqualOperation : SingleValueOperation
    {
        public bool Evaluate(int valueToCompare)
        {
            ValidateNullValue();
            return valueToCompare >= Convert.ToInt32(value);
        }

        public bool Evaluate(float valueToCompare)
        {
            ValidateNullValue();
            // The float is widened to double before it is compared against the converted bound.
            return valueToCompare >= Convert.ToDouble(value);
        }
    }

    public class LessThanOrEqualOperation : SingleValueOperation
    {
        public bool Evaluate(int valueToCompare)
        {
            ValidateNullValue();
            return valueToCompare <= Convert.ToInt32(value);
        }

        public bool Evaluate(float valueToCompare)
        {
            ValidateNullValue();
            return valueToCompare <= Convert.ToDouble(value);
        }
    }

    public class BetweenOperation
    {
        public object min;
        public object max;

        /// <summary>
        /// Both ends are inclusive: with min 3 and max 7, values 3 through 7 match and 8 does not.
        /// </summary>
        public bool Evaluate(int valueToCompare)
        {
            ValidateValues();
            ValidateIntValues();
            return valueToCompare >= Convert.ToInt32(min) && valueToCompare <= Convert.ToInt32(max);
        }

        private void ValidateValues()
        {
            if (min == null)
            {
                throw new CriteriaOperationInvalidValueException("Min cannot be null");
            }
            if (max == null)
            {
                throw new CriteriaOperationInvalidValueException("Max cannot be null");
            }
        }

        private void ValidateIntValues()
        {
            // Runs after ValidateValues, so both bounds are non-null here. A reversed range such
            // as min 7, max 3 throws instead of matching nothing.
            if (Convert.ToInt32(min) > Convert.ToInt32(max))
            {
                throw new CriteriaOperationInvalidValueException("Min cannot be greater than Max");
            }
        }
    }
}
