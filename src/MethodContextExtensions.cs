using System;
using Agilent.SS.Framework;
namespace Agilent.SS.Framework
{
	/// <summary>
	/// Extends the <see cref="MethodContext"/> class with new methods for
	/// manipulating parameter states, attributes, and validation.
	/// </summary>
	/// <remarks>
	/// These extensions isolate MethodContext internals from the application framework.
	/// </remarks>
	public static class MethodContextExtensions
	{
		/// <summary>
		/// Sets the valid values for a property that is of the Enum data type.
		/// </summary>
		/// <typeparam name="T">The enumeration type. The type information is not critical because the method uses
		/// an array for the set of valid values.</typeparam>
		/// <param name="context">The method context containing the parameter state.</param>
		/// <param name="component">The component whose property should be updated.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="validValues">A one-dimension array of enumeration values to set as valid for the property.</param>
		public static void SetValidEnums<T>(this MethodContext context, object component, string propertyName, params T[] validValues)
		{
			// Always passes verifyValue true, so the property may be reset to the first valid
			// value.
			context.SetValidEnums(component, propertyName, validValues, true);
		}
		/// <summary>
		/// Sets the valid values for a property that is of the Enum data type.
		/// </summary>
		/// <remarks>
		/// This overload is functionally identical to <see cref="setvalidenums"/>. The main difference
		/// is that this overload accepts a parameter of type <see cref="Array"/> rather than a generic array.
		/// </remarks>
		/// <param name="context">The method context containing the parameter state.</param>
		/// <param name="component">The component whose property should be updated.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="validValues">An array containing the data to be set in the target array.</param>
		public static void SetValidEnums(this MethodContext context, object component, string propertyName, Array validValues)
		{
			// Always passes verifyValue true.
			context.SetValidEnums(component, propertyName, validValues, true);
		}

		/// <summary>
		/// Sets the valid values for a property that is of the Enum data type.
		/// </summary>
		/// <remarks>
		/// This overload is functionally identical to <see cref="setvalidenums"/>. The main difference
		/// is that this overload accepts a parameter of type <see cref="Array"/> rather than a generic array,
		/// and an extra parameter to control value verification while setting the valid values.
		/// </remarks>
		/// <param name="context">The method context containing the parameter state.</param>
		/// <param name="component">The component whose property should be updated.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="validValues">An array containing the data to be set in the target array.</param>
		/// <param name="verifyValue">True to attempt to find a valid value with heuristics, false to not perform any heuristics.</param>
		public static void SetValidEnums(this MethodContext context, object component, string propertyName, Array validValues, bool verifyValue)
		{
			// valid values not specified, set to null
			if (validValues == null || validValues.Length == 0)
				return;
			// get the target state
			ParameterState state = context.FindParameterState(component, propertyName);
			// An unknown property is silently ignored.
			if (state != null)
			{
				// does a converter exist?
				EnumDescConverter converter = state.Converter as EnumDescConverter;
				// An existing converter of another type is replaced. The enum type is taken from
				// the first element, so all values must share that type.
				if (converter == null)
				{
					// no, setup new object for enums
					converter = new EnumDescConverter(validValues.GetValue(0).GetType());
					state.Converter = converter;
				}

				// assign valid values
				converter.ValidValues = validValues;              

				// The heuristic falls back to the first valid value whenever the current value is
				// null or not in the list. This writes the property through reflection.
				if (verifyValue)
				{
					// verify that the current enum value is valid...
					object currentValue = state.PropertyInfo.GetValue(component, null);
					if (currentValue == null || Array.IndexOf(validValues, currentValue, 0, validValues.Length) < 0)
					{
						//...it isn't so set the first one as the current value
						state.PropertyInfo.SetValue(component, validValues.GetValue(0), null);
					}
				}
			}
		}

		/// <summary>
		/// Returns the valid values for a property that returns an Enum type.
		/// </summary>
		/// <param name="context">The method context containing the parameter state.</param>
		/// <param name="component">The component whose property should be queried.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <returns>An array containing a list of valid values for the property. This will be null if the property
		/// is not valid or the type of the property is not an enumeration type.</returns>
		public static Array GetValidEnums(this MethodContext context, object component, string propertyName)
		{
			// Stays null when the parameter state is not found.
			Array validValues = null;
			// get the target state
			ParameterState state = context.FindParameterState(component, propertyName);
			if (state != null)
			{
				// does a converter exist?
				EnumDescConverter converter = state.Converter as EnumDescConverter;
				// Explicitly set valid values take priority over the full value list of the
				// property type.
				if (converter != null)
				{
					validValues = converter.ValidValues;
				}
				else
				{
					// property type may be an enum
					validValues = Function.GetEnumValues(state.PropertyInfo.PropertyType);
				}
			}

			return validValues;
		}

		/// <summary>
		/// Sets the customer attribute so the value can be displayed using the correct units and scale.
		/// </summary>
		/// <param name="context">The method context containing the parameter state.</param>
		/// <param name="component">The component whose property should be updated.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="value">An attribute containing scale information.</param>
		public static void SetAttribute(this MethodContext context, object component, string propertyName, Attribute value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			// get the target state
			ParameterState state = context.FindParameterState(component, propertyName);
			// Data is keyed by the attribute's runtime type, so a later attribute of the same type
			// overwrites the earlier one.
			if (state != null)
			{
				state.SetData(value.GetType(), value);
			}
		}

		/// <summary>
		/// Retrieves the custom attribute settings for the specified property.
		/// </summary>
		/// <param name="context">The method context containing the parameter state.</param>
		/// <param name="component">The component whose property should be queried.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <returns>An object containing the custom attributes for the specified property; otherwise null.</returns>
		[Obsolete]
		internal static T GetAttribute<T>(this MethodContext context, object component, string propertyName)
			where T : Attribute
		{
			T retval = null;
			// get the target state
			ParameterState state = context.FindParameterState(component, propertyName);
			if (state != null)
			{
				retval = state.GetData(typeof(T)) as T;
			}

			return retval;
		}

		/// <summary>
		/// Sets the value for a target UI component based on the type of the given teheta attribute.
		/// </summary>
		/// <param name="context">The method context containing the parameter state.</param>
		/// <param name="component">The component whose property should be updated.</param>
		/// <param name="value">An attribute containing scale information.</param>
		[Obsolete]
		internal static void SetAttribute(this MethodContext context, object component, Attribute value)
		{
			if (component == null)
				throw new ArgumentNullException("component");
			if (value == null)
				throw new ArgumentNullException("value");
			// State is keyed by the full type name string. GetAttribute<T> reads it back only when
			// T is exactly that runtime type.
			context.SetComponentState(component, value.GetType().ToString(), value);
		}

		/// <summary>
		/// Retrieves the value for a target UI component based on the type of the given teheta attribute.
		/// </summary>
		/// <param name="context">The method context containing the state information for the parameter.</param>
		/// <param name="component">The component whose state should be queried.</param>
		/// <returns>An instance of the queried attribute if found; otherwise null.</returns>
		internal static T GetAttribute<T>(this MethodContext context, object component) where T : Attribute
		{
			if (component == null)
				throw new ArgumentNullException("component");
			T retval = null;
			Type type = typeof(T);

			// Attributes stored at run time override those declared on the component's class;
			// inherited declarations are included through the true argument.
			retval = context.GetComponentState(component, type.ToString()) as T;

			if (retval == null)
			{
				var attributes = component.GetType().GetCustomAttributes(type, true) as T[];

				if (attributes != null && attributes.Length > 0)
				{
					retval = attributes[0];
				}
			}

			return retval;
		}
	}
}
