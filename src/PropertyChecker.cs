namespace Agilent.SS.Framework
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Checks a object.
    /// </summary>
    public class PropertyChecker
    {
        /// <summary>
        /// Gets or sets the names of ignored properties in check.
        /// </summary>
        public string[] IgnoredProperties { get; set; }

        /// <summary>
        /// Gets tracking list of property names.
        /// </summary>
        public System.Collections.Generic.List<string> TrackingList { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether an exception will be thrown if the object check is failed. The value is true by default.
        /// </summary>
        public bool CanThrowException { get; set; }

        /// <summary>
        /// Gets or sets Delta of double property comparison.
        /// </summary>
        public double Delta { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChecker"/> class.
        /// </summary>
        public PropertyChecker()
        {
            // Empty rather than null, so the ignore check can run without a null test, though a
            // null set later is also tolerated.
            this.IgnoredProperties = new string[0];
            // Holds the path of names from the root to the value being compared; each recursive
            // step pushes and pops one entry.
            this.TrackingList = new System.Collections.Generic.List<string>();
            this.CanThrowException = true;
            // The tolerance is used only by CheckDefaultValues for double and float properties;
            // ArePropertiesEqual compares exactly.
            this.Delta = 1e-10;
        }

        /// <summary>
        /// Checks the equality of two specified objects.
        /// </summary>
        /// <param name="expected">Expected object.</param>
        /// <param name="actual">Actual object.</param>
        /// <returns>True if expected object and actual object are the same. False if any is different.</returns>
        public bool ArePropertiesEqual(object expected, object actual)
        {
            bool result = true;

            // If values are null, return true.
            if (expected == null && actual == null)
            {
                return true;
            }
            else if (expected == null || actual == null)
            {
                if (this.CanThrowException)
                {
                    // With CanThrowException the message is prefixed with the tracking path, for
                    // example "Items/[2]/Name: one object is null."
                    throw new InvalidObjectException(this.BuildTrackingString() + "one object is null.");
                }
                else
                {
                    return false;
                }
            }

            // If types are different, return false.
            Type type0 = expected.GetType();
            Type type1 = actual.GetType();
            if (type0 != type1)
            {
                // A mismatch between two array types returns false instead of throwing, even when
                // CanThrowException is set.
                if (this.CanThrowException && (type0.IsArray == false || type1.IsArray == false))
                {
                    throw new InvalidObjectException(this.BuildTrackingString() + "type mismatch.");
                }
                else
                {
                    return false;
                }
            }

            // If enum value or primitive type, compare by Equality operator.
            if (type0.IsEnum || type0.IsPrimitive || type0 == typeof(string))
            {
                // Strings, enums and primitives are compared with Equals, so doubles here must
                // match exactly, with no Delta.
                result = expected.Equals(actual);
                if (this.CanThrowException && !result)
                {
                    throw new InvalidObjectException(this.BuildTrackingString() + expected.ToString() + " != " + actual.ToString());
                }

                return result;
            }

            // If type is a list, check all items.
            var list0 = expected as System.Collections.IList;
            if (list0 != null)
            {
                // Both have the same runtime type, so when the expected value is an IList the
                // actual one is too.
                var list1 = actual as System.Collections.IList;
                if (list0.Count != list1.Count)
                {
                    if (this.CanThrowException)
                    {
                        throw new InvalidObjectException(this.BuildTrackingString() + "list count mismatch.");
                    }
                    else
                    {
                        return false;
                    }
                }

                for (int count = 0; count < list0.Count; count++)
                {
                    var item0 = list0[count];
                    var item1 = list1[count];

                    if (item0 == null && item1 == null)
                    {
                        continue;
                    }
                    else if (item0 != null && item1 != null)
                    {
                        // The index is pushed in invariant form, such as "[3]", so the path reads
                        // the same in every culture.
                        this.TrackingList.Add("[" + count.ToString(CultureInfo.InvariantCulture) + "]");
                        // Once result is false the && skips further recursion, so only the first
                        // difference is checked and reported.
                        result = result && this.ArePropertiesEqual(item0, item1);
                        // The pop runs only if the recursive call returns; after a throw the
                        // tracking list keeps its stale entries.
                        this.TrackingList.RemoveAt(this.TrackingList.Count - 1);
                    }
                    else
                    {
                        if (this.CanThrowException)
                        {
                            throw new InvalidObjectException(this.BuildTrackingString() + "one item is null.");
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                return result;
            }

            // Otherwise, check all properties.
            PropertyInfo[] objInfos0 = ReflectionCache.GetReadWriteProperties(expected.GetType());

            foreach (PropertyInfo objInfo0 in objInfos0)
            {
                // Both values are read before the ignore test, so getters of ignored properties
                // still run and may throw.
                object value0 = objInfo0.GetValue(expected, null);
                object value1 = objInfo0.GetValue(actual, null);

                // Ignored names match at every depth, not only on the root object.
                if (this.IgnoredProperties != null && this.IgnoredProperties.Contains(objInfo0.Name))
                {
                    continue;
                }

                this.TrackingList.Add(objInfo0.Name);
                result = result && this.ArePropertiesEqual(value0, value1);
                this.TrackingList.RemoveAt(this.TrackingList.Count - 1);
            }

            return result;
        }

        /// <summary>
        /// Build a tracking property string for exception.
        /// </summary>
        /// <returns>Tracking property string for exception.</returns>
        private string BuildTrackingString()
        {
            // An empty path still yields ": " as the message prefix.
            return string.Join("/", this.TrackingList.ToArray()) + ": ";
        }

        /// <summary>
        /// Checks properties have attributes of default values.
        /// </summary>
        /// <param name="type">Type of class to check.</param>
        /// <returns>If true, all properties have attributes of default values.</returns>
        public bool CheckDefaultValues(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // The type needs a constructor that ReflectionCache can call, since default values are
            // read from a fresh instance.
            object obj = ReflectionCache.CreateInstance(type);

            /// Prepare test items.
            PropertyItem[] testItems = ReflectionCache.GetPropertyItems(type).Where(pi => pi.CustomAttribute<DefaultValueAttribute>() != null).ToArray();

            if (testItems.Length == 0)
            {
                return true;
            }

            /// Check property values of an instance and Default Values.
            for (int count = 0; count < testItems.Length; count++)
            {
                PropertyInfo propInfo = testItems[count].Property;
                object expected = propInfo.GetValue(obj, null);

                // A null value from the constructor is reported as a fault, even for properties
                // whose declared default is null.
                if (expected == null)
                {
                    if (this.CanThrowException)
                    {
                        throw new InvalidObjectException(string.Format(CultureInfo.InvariantCulture, "{0}.{1} is not initialized in default constructor.", type.Name, propInfo.Name));
                    }
                    else
                    {
                        return false;
                    }
                }

                object actual = testItems[count].CustomAttribute<DefaultValueAttribute>().Value;

                // A null attribute value always throws, whatever CanThrowException says.
                if (actual == null)
                {
                    throw new InvalidObjectException(string.Format(CultureInfo.InvariantCulture, "{0}.{1} has no incorrect DefaultValueAttribute", type.Name, propInfo.Name));
                }

                if (!expected.Equals(actual))
                {
                    // Floating-point values pass within Delta; for example 0.1 against
                    // 0.1000000000001 differs by 1e-13 and is accepted.
                    if (propInfo.PropertyType == typeof(double) || propInfo.PropertyType == typeof(float))
                    {
                        if (Math.Abs(Convert.ToDouble(expected, CultureInfo.InvariantCulture) - Convert.ToDouble(actual, CultureInfo.InvariantCulture)) <= this.Delta)
                        {
                            continue;
                        }
                        else if (this.CanThrowException)
                        {
                            // An out-of-tolerance float or double throws when CanThrowException
                            // is set.
                            throw new InvalidObjectException(string.Format(CultureInfo.InvariantCulture, "{0}.{1} has incorrect DefaultValueAttribute. The value is {2}, but the default value is {3}", type.Name, propInfo.Name, expected, actual));
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (this.CanThrowException)
                        {
                            throw new InvalidObjectException(string.Format(CultureInfo.InvariantCulture, "{0}.{1} has incorrect DefaultValueAttribute.", type.Name, propInfo.Name));
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            // This re-check uses exact Equals for other types; a float or double was already
            // checked within Delta above.
            return testItems.All(pi => pi.Property.PropertyType == typeof(double) || pi.Property.PropertyType == typeof(float) || pi.Property.GetValue(obj, null).Equals(pi.CustomAttribute<DefaultValueAttribute>().Value));
        }
    }
}
