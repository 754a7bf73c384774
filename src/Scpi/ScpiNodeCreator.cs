/*
 * Part of an abstract node creator that turns reflected members into SCPI nodes: it derives
 * mixed-case SCPI names, creates and reads typed data elements, and finds the application
 * component a node stands for. BuildFullScpiName combines an explicit or derived short name with
 * the parent's name and stores the result in FullName. FindComponent turns the Cache chain into a
 * list of child indices, resolving list suffixes from the parsed command data, then walks the
 * ScpiBuilder's application node tree with them. The static CreateDataElement, SetDataElementValue
 * and GetDataElementValue methods each dispatch on the CLR type or the element kind and wrap or
 * unwrap nondecimal and list values. Subclasses supply Initialize and MakeScpiNode.
 */
namespace Agilent.SS.Framework.Scpi
{
	using System;
	using System.Collections;
	using Agilent.Cdf.Api.UI.UIAdapters;
	using Agilent.Cdf.Api;
	using Agilent.Cdf.Api.UI;
	using Agilent.Cdf.Api.UI.Scpi;
	using System.Reflection;
	using System.Text;																
	using Agilent.SS.Framework.DynamicProxy;
	using System.Globalization;
	using System.Collections.Generic;




	/// <summary>
	/// Represenent FW internal data	ScpiNodeCreator
	/// </summary>
	public abstract partial class ScpiNodeCreator : IScpiNodeCreator
	{

		//
		// Additional methods
		// 
		#region Additional methods

		public virtual string BuildFullScpiName(string parentName)
		{
			// An empty attribute name falls back to a mixed-case form of the member's own name,
			// e.g. a member called power gives POWer.
			string attributeName = (this.Attribute.Name.Length == 0) ? ScpiNodeCreator.MixedName(this.MemberInfo.Name) : this.Attribute.Name;

			//Build the full Name for this scpi node
			string fullName = ScpiReflector.ConcatScpiName(parentName, attributeName);
				
			// The combined name is cached in FullName, so FullName only holds a value once this
			// method has run for the node.
			this.FullName = fullName;
			return fullName;
		}

		/// <summary>
		/// Returns the settings provider of the proxy's AppInterceptor when the component has one,
		/// otherwise the value of the application's root node if that value is an ISettingProvider,
		/// and null if neither applies.
		/// </summary>
		protected ISettingProvider FindSettingsProvider(object component)
		{
			AppInterceptor appInterceptor = GetAppInterceptor(component);

			ISettingProvider settingsProvider = null;
			if (appInterceptor != null)
			{
				settingsProvider = appInterceptor.SettingsProvider;
			}
			else
			{
				// Fallback used for components that are not proxies or whose interceptor is not an
				// AppInterceptor.
				settingsProvider = this.ScpiBuilder.AppNodeInfo.Value as ISettingProvider;
			}

			return settingsProvider;
		}

		/// <summary>
		/// Returns null when value does not implement IProxyTargetProvider or its interceptor is
		/// some other type, so callers must handle null.
		/// </summary>
		protected static AppInterceptor GetAppInterceptor(object value)
		{
			IProxyTargetProvider itRepresentative = value as IProxyTargetProvider;
			AppInterceptor appInterceptor = null;
			if (itRepresentative != null)
			{
				appInterceptor = itRepresentative.GetInterceptor() as AppInterceptor;
			}

			return appInterceptor;
		}

		/// <summary>
		/// Resolves this node's component for one command: the suffix values in data choose the
		/// element in each list along the path from the root to this node.
		/// </summary>
		protected object FindComponent(IDictionary data)
		{
			List<int> intList = FindIndices(this.Cache, data);
			object result = FindComponent(this.ScpiBuilder.AppNodeInfo,intList);

			return result;
		}

		/// <summary>
		/// Walks from p up through its Parent links. Each node that has a parent adds one index:
		/// the parsed list suffix when the parent is a list, otherwise the node's own
		/// NodeInfo.Number. The root adds nothing, and a null p gives an empty list.
		/// </summary>
		private static List<int> FindIndices(PropertyCache p, IDictionary data)
		{
			List<int> result = new List<int>();
			while(p != null)
			{
				PropertyCache parent = p.Parent;
				if(parent != null)
				{
					if(parent.ListSuffix != null)
					{
						// data is keyed by the parent's ListSuffix object; a missing entry yields
						// null and falls back to the suffix value stored on the parent.
						object value = data[parent.ListSuffix];
						int logicalIndex;
						if(value != null)
						{
							// Suffixes are made zero-based by subtracting SuffixMinimum: with
							// SuffixMinimum 1, suffix 3 gives logical index 2.
							logicalIndex = (int)value - parent.Attribute.SuffixMinimum;
						}
						else
						{
							logicalIndex = AccessorHelper.GetValue<IntDataElement, int>(parent.ListSuffixValue) - parent.Attribute.SuffixMinimum;
						}
						if (parent.SuffixMapping != null)
						{
							// With a mapping, the logical index is replaced by its position in
							// SuffixMapping, e.g. mapping {0, 2, 5} turns 2 into 1. A value absent
							// from the mapping throws a settings-conflict InstrumentException.
							logicalIndex = Array.IndexOf(parent.SuffixMapping, logicalIndex);
							if (logicalIndex < 0)
							{
								throw new InstrumentException(ScpiStatusNumber.SettingsConflict);
							}
						}
						result.Add(logicalIndex);
					}
					else
					{
						result.Add(p.NodeInfo.Number);
					}
				}
				p = parent;
			}
			// Indices were gathered leaf to root, and the reversal puts them in root-to-leaf order
			// for FindComponent.
			result.Reverse();
			return result;
		}

		/// <summary>
		/// Descends from appNodeInfo, taking Children[index] once per list entry. An empty list
		/// returns the root's value, and any index outside a node's child range returns null
		/// instead of throwing.
		/// </summary>
		private static object FindComponent(NodeItem appNodeInfo, List<int> list)
		{
			NodeItem cur = appNodeInfo;
			for(int i=0;i< list.Count;i++)
			{
				int index = list[i];
				if(index < 0 || index >= cur.Children.Count) return null;

				cur = cur.Children[index];				
			}
			return cur.Value;
		}


		/// <summary>
		/// minValue and maxValue are cast to NumericConstraint, so any other non-null type throws
		/// InvalidCastException. Range limits are applied only to int and double, and only when
		/// both constraints are given.
		/// </summary>
		public DataElement CreateDataElement (Type type, object defaultValue, object minValue, object maxValue)
		{
			DataElement result = null;

			NumericConstraint numericConstraintMin = (NumericConstraint)minValue;
			NumericConstraint numericConstraintMax =  (NumericConstraint)maxValue;

			if (type.Equals(typeof(int)))
			{
				// With both limits and no default, the element starts at the minimum. For example,
				// min 1 and max 10 give a start value of 1.
				if (numericConstraintMin != null && numericConstraintMax != null)
					result = new IntDataElement(defaultValue == null ? (int)numericConstraintMin.Value : (int)defaultValue, numericConstraintMin, numericConstraintMax);
				else
					result = new IntDataElement(defaultValue == null ? 0 : (int)defaultValue);
			}
			else if (type.Equals(typeof(double)))
			{
				// Doubles are created with AccuracyFactory.Fixed(10) here and in both other
				// overloads.
				if (numericConstraintMin != null && numericConstraintMax != null)
					result = new DoubleDataElement(defaultValue == null ? (double)numericConstraintMin.Value : (double)defaultValue, AccuracyFactory.Fixed(10), numericConstraintMin, numericConstraintMax);
				else
					result = new DoubleDataElement(defaultValue == null ? (double)0 : (double)defaultValue, AccuracyFactory.Fixed(10));
			}
			else if (type.Equals(typeof(long)))
			{
				// long and ulong become NondecimalDataElement; the boxed default must match the
				// requested type exactly or unboxing throws.
				if (defaultValue != null)
					result = new NondecimalDataElement(new NondecimalValue((long)defaultValue));
				else
					result = new NondecimalDataElement(new NondecimalValue((long)0));
			}
			else if (type.Equals(typeof(ulong)))
			{
				if (defaultValue != null)
					result = new NondecimalDataElement(new NondecimalValue((ulong)defaultValue));
				else
					result = new NondecimalDataElement(new NondecimalValue((ulong)0));
			}
			else
				result = CreateDataElement(type, defaultValue);

			return result;
		}

		/// <summary>
		/// Handles string, bool, enum and array types as well as numbers. Types it does not know
		/// are passed to the static one-argument overload. It reads this.Attribute for the string
		/// length limit, so Attribute must be set first.
		/// </summary>
		public DataElement CreateDataElement(Type type, object defaultValue)
		{
			DataElement result = null;

			if (type.Equals(typeof(string)))
			{
				String defalutStr = String.Empty;
				String _defaultValue = defaultValue as String;
				if (_defaultValue != null)
					defalutStr = _defaultValue;

				// The string limit is the attribute's MaxStringLength when positive, otherwise at
				// least 255: a 300-character default gives a limit of 300.
				if(this.Attribute.MaxStringLength>0)
					result = new StringDataElement(defalutStr, 0, this.Attribute.MaxStringLength);
				else
					result = new StringDataElement(defalutStr, 0, 255 < defalutStr.Length ? defalutStr.Length : 255);
			}
			else if (type.Equals(typeof(int)))
			{
				if (defaultValue != null)
					result = new IntDataElement((int)defaultValue);
				else
					result = new IntDataElement(0);
			}
			else if (type.Equals(typeof(double)))
			{
				if (defaultValue != null)
					result = new DoubleDataElement((double)defaultValue, AccuracyFactory.Fixed(10));
				else
					result = new DoubleDataElement((double)0, AccuracyFactory.Fixed(10));
			}
			else if (type.Equals(typeof(long)))
			{
				if (defaultValue != null)
					result = new NondecimalDataElement(new NondecimalValue((long)defaultValue));
				else
					result = new NondecimalDataElement(new NondecimalValue((long)0));
			}
			else if (type.Equals(typeof(ulong)))
			{
				if (defaultValue != null)
					result = new NondecimalDataElement(new NondecimalValue((ulong)defaultValue));
				else
					result = new NondecimalDataElement(new NondecimalValue((ulong)0));
			}
			else if (type.Equals(typeof(bool)))
			{
				// defaultValue is not used for bool; the element always starts false.
				result = new BooleanDataElement(false);
			}
			else if (type.IsEnum)
			{
				Array array = Function.GetEnumValues(type);
				if (array.Length > 0)
				{
					// An enum element starts at the first value Function.GetEnumValues returns. An
					// enum with no values leaves result null.
					result = new EnumDataElement((Enum)array.GetValue(0));
				}
			}
			else if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				// Only arrays of value types get a ListDataElement, starting empty; other element
				// types return null.
				if (elementType.IsValueType == true)
				{
					Array valuesArray = Array.CreateInstance(elementType, 0);
					result = new ListDataElement(valuesArray);
				}
			}
			else
				result = CreateDataElement(type);
			
			return result;
		}

		/// <summary>
		/// Static default-only version with no attribute: strings get the single-argument
		/// StringDataElement constructor, and unsupported types, empty enums or reference-type
		/// arrays give null.
		/// </summary>
		public static DataElement CreateDataElement(Type type)
		{
			DataElement result = null;
			if (type.Equals(typeof(string)))
			{
				result = new StringDataElement(String.Empty);
			}
			else if (type.Equals(typeof(int)))
			{
				result = new IntDataElement(0);
			}
			else if (type.Equals(typeof(double)))
			{
				result = new DoubleDataElement((double)0, AccuracyFactory.Fixed(10));
			}
            else if (type.Equals(typeof(long)))
            {
                result = new NondecimalDataElement(new NondecimalValue((long)0));
            }
            else if (type.Equals(typeof(ulong)))
            {
                result = new NondecimalDataElement(new NondecimalValue((ulong)0));
            }
			else if (type.Equals(typeof(bool)))
			{
				result = new BooleanDataElement(false);
			}
			else if (type.IsEnum)
			{
				Array array = Function.GetEnumValues(type);
				if (array.Length > 0)
				{
					result = new EnumDataElement((Enum)array.GetValue(0));
				}
			}
			else if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				if(elementType.IsValueType == true)
				{
					Array valuesArray = Array.CreateInstance(elementType, 0);
					result = new ListDataElement(valuesArray);
				}
			}
			return result;
		}

		/// <summary>
		/// Writes a plain CLR value into the element through AccessorHelper, choosing the branch
		/// from the element's kind. Several kinds ignore values of the wrong type, but int, bool,
		/// long and ulong use unboxing casts that throw InvalidCastException on a mismatch.
		/// </summary>
		public static void SetDataElementValue(DataElement element, object value)
		{
			StringDataElement stringDataElement = element as StringDataElement;
			IntDataElement intDataElement = element as IntDataElement;
			DoubleDataElement doubleDataElement = element as DoubleDataElement;
			BooleanDataElement booleanDataElement = element as BooleanDataElement;
			EnumDataElement enumDataElement = element as EnumDataElement;
			NondecimalDataElement nondecimalDataElement = element as NondecimalDataElement;
			ListDataElement listDataElement = element as ListDataElement;
			QuantityDataElement quantityDataElement = element as QuantityDataElement;

			// The quantity kind is tested before the others and accepts only a double. Any other
			// value leaves the element unchanged.
			if (quantityDataElement != null)
			{
				if (value is double)
				{
					double _value = (double)value;
					AccessorHelper.SetValue<QuantityDataElement, double>(quantityDataElement, _value);
				}
			}
			else if (stringDataElement != null)
			{
				String _value = value as String;
				if (_value != null)
					AccessorHelper.SetValue<StringDataElement, String>(stringDataElement, _value);
			}
			else if (intDataElement != null)
			{
				// The value must be a boxed int; a boxed long or double throws here.
				int _value = (int)value;
				AccessorHelper.SetValue<IntDataElement, int>(intDataElement, _value);
			}
			else if (doubleDataElement != null)
			{
				// A double element accepts a double or a long, the long being converted to double.
				// Other numeric types are ignored.
				if (value is double)
				{
					double _value = (double)value;
					AccessorHelper.SetValue<DoubleDataElement, double>(doubleDataElement, _value);
				}
				else if (value is long)
				{
					long _value = (long)value;
					AccessorHelper.SetValue<DoubleDataElement, double>(doubleDataElement, (double)_value);
				}
			}
			else if (booleanDataElement != null)
			{
				bool _value = (bool)value;
				AccessorHelper.SetValue<BooleanDataElement, bool>(booleanDataElement, _value);
			}
			else if (enumDataElement != null)
			{
				AccessorHelper.SetValue(enumDataElement, value);
			}
			else if (nondecimalDataElement != null)
			{
				// Nondecimal elements pick the conversion from their ElementType: long and ulong
				// are unboxed, and a byte element expects an array.
				if (nondecimalDataElement.ElementType == typeof(long))
				{
					long _value = (long)value;
					NondecimalValue _nondecimalValue = new NondecimalValue(_value);
					AccessorHelper.SetValue<NondecimalDataElement, NondecimalValue>(nondecimalDataElement, _nondecimalValue);
				}
				else if (nondecimalDataElement.ElementType == typeof(ulong))
				{
					ulong _value = (ulong)value;
					NondecimalValue _nondecimalValue = new NondecimalValue(_value);
					AccessorHelper.SetValue<NondecimalDataElement, NondecimalValue>(nondecimalDataElement, _nondecimalValue);
				}
				else if (nondecimalDataElement.ElementType == typeof(byte))
				{
					Array _value = value as Array;
					// A null or empty array is skipped, so the element keeps its previous value.
					if (_value != null && _value.Length>0)
					{
						NondecimalValue _nondecimalValue = new NondecimalValue(_value);
						AccessorHelper.SetValue<NondecimalDataElement, NondecimalValue>(nondecimalDataElement, _nondecimalValue);
					}
				}
			}
			else if (listDataElement != null)
			{
				// List elements take any array and wrap it in a ListValue; a non-array value is
				// ignored.
				Array _value = value as Array;
				if (_value != null)
				{
					ListValue _listValue = new ListValue(_value);
					AccessorHelper.SetValue<ListDataElement, ListValue>(listDataElement, _listValue);
				}
			}
		}

		/// <summary>
		/// Follows the same dispatch as the two-argument overload. In the byte branch it builds the
		/// NondecimalValue from whatever value casts to, with no null or length test.
		/// </summary>
		public static void SetDataElementValue(DataElement element, object value, SessionId session)
		{
			StringDataElement stringDataElement = element as StringDataElement;
			IntDataElement intDataElement = element as IntDataElement;
			DoubleDataElement doubleDataElement = element as DoubleDataElement;
			BooleanDataElement booleanDataElement = element as BooleanDataElement;
			EnumDataElement enumDataElement = element as EnumDataElement;
			NondecimalDataElement nondecimalDataElement = element as NondecimalDataElement;
			ListDataElement listDataElement = element as ListDataElement;
			QuantityDataElement quantityDataElement = element as QuantityDataElement;

			if (quantityDataElement != null)
			{
				if (value is double)
				{
					double _value = (double)value;
					AccessorHelper.SetValue<QuantityDataElement, double>(quantityDataElement, _value);
				}
			}
			else if (stringDataElement != null)
			{
				String _value = value as String;
				if (_value != null)
					AccessorHelper.SetValue<StringDataElement, String>(stringDataElement, _value);
			}
			else if (intDataElement != null)
			{
				int _value = (int)value;
				AccessorHelper.SetValue<IntDataElement, int>(intDataElement, _value);
			}
			else if (doubleDataElement != null)
			{
				if (value is double)
				{
					double _value = (double)value;
					AccessorHelper.SetValue<DoubleDataElement, double>(doubleDataElement, _value);
				}
				else if (value is long)
				{
					long _value = (long)value;
					AccessorHelper.SetValue<DoubleDataElement, double>(doubleDataElement, (double)_value);
				}
			}
			else if (booleanDataElement != null)
			{
				bool _value = (bool)value;
				AccessorHelper.SetValue<BooleanDataElement, bool>(booleanDataElement, _value);
			}
			else if (enumDataElement != null)
			{
				AccessorHelper.SetValue(enumDataElement, value);
			}
			else if (nondecimalDataElement != null)
			{
				if (nondecimalDataElement.ElementType == typeof(long))
				{
					long _value = (long)value;
					NondecimalValue _nondecimalValue = new NondecimalValue(_value);
					AccessorHelper.SetValue<NondecimalDataElement, NondecimalValue>(nondecimalDataElement, _nondecimalValue);
				}
				else if (nondecimalDataElement.ElementType == typeof(ulong))
				{
					ulong _value = (ulong)value;
					NondecimalValue _nondecimalValue = new NondecimalValue(_value);
					AccessorHelper.SetValue<NondecimalDataElement, NondecimalValue>(nondecimalDataElement, _nondecimalValue);
				}
				else if (nondecimalDataElement.ElementType == typeof(byte))
				{
					Array _value = value as Array;
					NondecimalValue _nondecimalValue = new NondecimalValue(_value);
					AccessorHelper.SetValue<NondecimalDataElement, NondecimalValue>(nondecimalDataElement, _nondecimalValue);
				}
			}
			else if (listDataElement != null)
			{
				Array _value = value as Array;
				if (_value != null)
				{
					ListValue _listValue = new ListValue(_value);
					AccessorHelper.SetValue<ListDataElement, ListValue>(listDataElement, _listValue);
				}
			}
		}

		/// <summary>
		/// Reverse of SetDataElementValue: returns a plain CLR value, with nondecimal values
		/// converted back to long, ulong or a byte array and lists converted to arrays. Element
		/// kinds not listed here return null.
		/// </summary>
		public static object GetDataElementValue(DataElement element)
		{
			object returnValue = null;

			StringDataElement stringDataElement = element as StringDataElement;
			IntDataElement intDataElement = element as IntDataElement;
			DoubleDataElement doubleDataElement = element as DoubleDataElement;
			BooleanDataElement booleanDataElement = element as BooleanDataElement;
			EnumDataElement enumDataElement = element as EnumDataElement;
			NondecimalDataElement nondecimalDataElement = element as NondecimalDataElement;
			ListDataElement listDataElement = element as ListDataElement;

			if (stringDataElement != null)
			{
				returnValue = AccessorHelper.GetValue<StringDataElement, String>(stringDataElement);
			}
			else if (intDataElement != null)
			{
				returnValue = AccessorHelper.GetValue<IntDataElement, int>(intDataElement);
			}
			else if (doubleDataElement != null)
			{
				returnValue = AccessorHelper.GetValue<DoubleDataElement, double>(doubleDataElement);
			}
			else if (booleanDataElement != null)
			{
				returnValue = AccessorHelper.GetValue<BooleanDataElement, bool>(booleanDataElement);
			}
			else if (enumDataElement != null)
			{
				// Enum values are read through the general object accessor, so the caller gets the
				// boxed enum member.
				returnValue = AccessorHelper.GetValue<DataElement, object>(enumDataElement);
			}
			else if (nondecimalDataElement != null)
			{
				if (nondecimalDataElement.ElementType == typeof(long))
				{
					NondecimalValue _nondecimalValue = AccessorHelper.GetValue<NondecimalDataElement, NondecimalValue>(nondecimalDataElement);
					// ToValueType is used for both long and ulong element types; only the byte
					// type uses ToArray.
					returnValue = _nondecimalValue.ToValueType();
				}
				else if (nondecimalDataElement.ElementType == typeof(ulong))
				{
					NondecimalValue _nondecimalValue = AccessorHelper.GetValue<NondecimalDataElement, NondecimalValue>(nondecimalDataElement);
					returnValue = _nondecimalValue.ToValueType();
				}
				else if (nondecimalDataElement.ElementType == typeof(byte))
				{
					NondecimalValue _nondecimalValue = AccessorHelper.GetValue<NondecimalDataElement, NondecimalValue>(nondecimalDataElement);
					returnValue = _nondecimalValue.ToArray();
				}
			}
			else if (listDataElement != null)
			{
				ListValue _listValue = AccessorHelper.GetValue<ListDataElement, ListValue>(listDataElement);
				if (_listValue != null)
				{
					returnValue = _listValue.ToArray();
				}
			}

			return returnValue;
		}

		/// <summary>
		/// A value held in data under the element itself takes precedence over the element's own
		/// stored value. Only nondecimal and list values are unwrapped; other kinds are returned
		/// exactly as found in data.
		/// </summary>
		public static object GetDataElementValue(DataElement element, IDictionary data)
		{
			object returnValue = data[element];
			
			// With no entry in data, the result is the same as the single-argument overload.
			if(returnValue == null)
			{
				returnValue = GetDataElementValue(element);
				return returnValue;
			}

			
			NondecimalDataElement nondecimalDataElement = element as NondecimalDataElement;
			ListDataElement listDataElement = element as ListDataElement;

			if (nondecimalDataElement != null)
			{
				if (nondecimalDataElement.ElementType == typeof(long))
				{
					NondecimalValue _nondecimalValue =  returnValue as NondecimalValue;
					returnValue = _nondecimalValue.ToValueType();
				}
				else if (nondecimalDataElement.ElementType == typeof(ulong))
				{
					NondecimalValue _nondecimalValue =  returnValue as NondecimalValue;
					returnValue = _nondecimalValue.ToValueType();
				}
				else if (nondecimalDataElement.ElementType == typeof(byte))
				{
					NondecimalValue _nondecimalValue =  returnValue as NondecimalValue;
					returnValue = _nondecimalValue.ToArray();
				}
			}
			else if (listDataElement != null)
			{
				ListValue _listValue =  returnValue as ListValue;
				if (_listValue != null)
				{
					returnValue = _listValue.ToArray();
				}
			}
			
			return returnValue;
		}

        public static ScpiParameter[] CreateParameters(DataElement[] dataElements, CommandUIAction commandAction,
            QueryUIAction queryAction, out ScpiCommand command, out ScpiQuery query)
        {
            // Passes a null EnumParameter to a further overload, so no enumeration parameter is
            // attached.
            return CreateParameters(dataElements, commandAction, queryAction, out command, out query, (EnumParameter)null);
        }

        /// <summary>
        /// responseElements give the shared parameter list, used as the query's response and as the
        /// command's parameters, while parameterElements become the query's own arguments. A null
        /// responseElements returns null and leaves both command and query null.
        /// </summary>
        public static ScpiParameter[] CreateParameters(DataElement[] responseElements, DataElement[] parameterElements, CommandUIAction commandAction,
           QueryUIAction queryAction, out ScpiCommand command, out ScpiQuery query)
        {
            ScpiParameter[] queryParameters = null;
            query = null;
            command = null;
            if (responseElements != null)
            {
                queryParameters = MakeQueryParameters(responseElements);
                // A query is built only for a non-null, non-Empty queryAction; otherwise query
                // stays null.
                if (query == null && queryAction != null && queryAction != QueryUIAction.Empty)
                {
                    query = new ScpiQuery(MakeQueryParameters(parameterElements),
                        queryAction, queryParameters);
                }
                // The command reuses the same parameter array as the query response, so the set
                // form and the query answer have the same layout.
                if (commandAction != null && commandAction != CommandUIAction.Empty)
                {
                    command = new ScpiCommand(queryParameters, commandAction);
                }
            }
            return queryParameters;
        }

		//
		// Static methods
		//

		/// <summary>
		/// Get SCPI name from the attribute setting or the identifier name.
		/// </summary>
		public static string GetScpiName(ScpiNodeNameAttribute attribute, Type propertyType, string propertyName)
		{
			// An explicit attribute name always wins, and the fallbacks below run only when it is
			// empty.
			string attributeName = attribute.Name;
			if(attributeName.Length == 0)
			{
				// For a type that is not an IList, the name comes from the property name.
				if (!(typeof(IList).IsAssignableFrom(propertyType)))
				{
					attributeName = ScpiNodeCreator.MixedName(propertyName);
				}
				else
				{
					// IList type, we need to use the element name
					if (propertyType.IsArray)
					{
						// For an array, the element type's own ScpiNodeNameAttribute names the
						// node, including one found by inheritance. If that is empty, its type
						// name is used, e.g. an element type named Trace gives TRACe.
						Type baseType = propertyType.GetElementType();
						ScpiNodeNameAttribute[] arr = baseType.GetCustomAttributes(typeof(ScpiNodeNameAttribute), true) as ScpiNodeNameAttribute[];

						if(arr.Length > 0)
						{
							attributeName = arr[0].Name;
						}
						
						// Non-array IList types keep the empty name, so callers may get an empty
						// string back.
						if(attributeName.Length == 0)
						{
							attributeName = ScpiNodeCreator.MixedName(baseType.Name);
						}
					}
				}
			}
			
			return attributeName;
		}

		/// <summary>
		/// Convert identifier name to a mixed case scpi name. ex. helloWorld => HWORld
		/// </summary>
		private static string MixedName(string identifierName)
		{
			// convert identifierName to all capital letters
			StringBuilder sb = new StringBuilder();
			// Trace for helloWorld: 'H' is added, the loop adds 'W' and sets index 5, and the tail
			// orld is added upper-cased, giving HWORLD.
			if (identifierName.Length > 0)
			{
				sb.Append(char.ToUpper(identifierName[0], CultureInfo.InvariantCulture));
			}

			// index marks the last upper-case letter; when there is none it stays 0, so everything
			// after the first character is added upper-cased.
			int index = 0;
			for (int i = 1; i < identifierName.Length; i++)
			{
				if (char.IsUpper(identifierName[i]))
				{
					sb.Append(char.ToUpper(identifierName[i], CultureInfo.InvariantCulture));
					index = i;
				}
			}
			
			// append the rest after the last capital letter
			string removeEnd = identifierName.Substring(index+1);
			sb.Append(removeEnd.ToUpper(CultureInfo.InvariantCulture));
			
			string result = sb.ToString();

			// All appended characters were upper-cased with the invariant culture, so for ASCII
			// letters IndexOfLower returns -1 and the length rule below sets the upper-case
			// prefix.
			int lowerIndex = IndexOfLower(result);
			// convert lowercase to uppercase in SCPI name, level 2
			if (lowerIndex <= 1) 
			{
				// The upper-case prefix is 4 characters, or 3 when the result is longer than 4 and
				// its fourth character is a vowel. FREQUENCY gives FREQuency, POWER gives POWer
				// and SPAN stays SPAN.
				lowerIndex = Math.Min(result.Length, 4);
				if ((result.Length > 4) && ("AEIOUaeiou".IndexOf(result[3]) >= 0))
				{
					lowerIndex = 3;
				}
			}

			// Characters after the prefix are lower-cased, so HWORLD becomes HWORld.
			string r1 = result.Substring(0, lowerIndex);
			r1 += result.Remove(0, lowerIndex).ToLower(CultureInfo.InvariantCulture);

			// Names are cut to 12 characters at most.
			r1 = (r1.Length > 12) ? r1.Substring(0, 12) : r1;

			return r1;
		}

		/// <summary>
		/// Only ASCII lower-case letters count; other characters are never matched.
		/// </summary>
		private static int IndexOfLower(string s)
		{
			return s.IndexOfAny(("abcdefghijklmnopqrstuvwxyz").ToCharArray());
		}
		#endregion

		//
		// Public Instance Properties
		//
		#region Public Instance Properties

		public Agilent.Cdf.Api.UI.DataElement DataElement
		{
			get { return dataElement; }
			set { dataElement = value; }
		}

		/// <summary>
		/// Element that holds the node's value; not set anywhere in this part of the class.
		/// </summary>
		private Agilent.Cdf.Api.UI.DataElement dataElement;

		/// <summary>
		/// Supplies the explicit SCPI name and MaxStringLength. BuildFullScpiName and
		/// CreateDataElement(Type, object) read it, so it must be set before either is called.
		/// </summary>
		public Agilent.SS.Framework.ScpiNodeNameAttribute Attribute
		{
			get { return attribute; }
			set { attribute = value; }
		}

		private Agilent.SS.Framework.ScpiNodeNameAttribute attribute;

		/// <summary>
		/// Member whose name is the fallback for BuildFullScpiName when the attribute name is
		/// empty.
		/// </summary>
		public System.Reflection.MemberInfo MemberInfo
		{
			get { return memberInfo; }
			set { memberInfo = value; }
		}

		private System.Reflection.MemberInfo memberInfo;

		/// <summary>
		/// Only this class and its subclasses can set the name, normally through BuildFullScpiName.
		/// </summary>
		public string FullName
		{
			get { return fullName; }
			protected set { fullName = value; }
		}
		private string fullName;

		/// <summary>
		/// Position of this node in the property tree. FindComponent starts its upward walk to the
		/// root here, so it must be set before that call.
		/// </summary>
		public Agilent.SS.Framework.Scpi.PropertyCache Cache
		{
			get { return cache; }
			set { cache = value; }
		}

		private Agilent.SS.Framework.Scpi.PropertyCache cache;

		/// <summary>
		/// Its AppNodeInfo is the root node searched by FindComponent and the fallback settings
		/// provider in FindSettingsProvider.
		/// </summary>
		public ScpiBuilder ScpiBuilder
		{
			get { return scpiBuilder; }
			set { scpiBuilder = value; }
		}
		private ScpiBuilder scpiBuilder;
		#endregion


		//
		// Public Instance Methods
		//
		#region Public Instance Methods
		public abstract void Initialize();
		/// <summary>
		/// Subclasses build the concrete SCPI node for scpiName, which is typically the result of
		/// BuildFullScpiName.
		/// </summary>
		public abstract Agilent.Cdf.Api.UI.Scpi.ScpiNode MakeScpiNode(string scpiName);
		#endregion
    }
}
