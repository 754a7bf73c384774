namespace Agilent.SS.Framework.Scpi
{
	using System.Collections.Generic;
	using Agilent.Cdf.Api.UI;
	using Agilent.Cdf.Api.UI.Scpi;
	using Agilent.Cdf.Api.UI.UIAdapters;

	public abstract partial class ScpiNodeCreator
	{
		/// <summary>
		/// Same as the overload without an enum parameter, except that the query takes
		/// enumParameter (the optional MIN/MAX/DEF selector) as its argument when one is given.
		/// The command is made only for a non-null, non-Empty action.
		/// </summary>
		public static ScpiParameter[] CreateParameters(DataElement[] dataElements, CommandUIAction commandAction,
			QueryUIAction queryAction, out ScpiCommand command, out ScpiQuery query, EnumParameter enumParameter)
		{
			ScpiParameter[] parameters = null;
			command = null;
			query = null;
			if (dataElements != null)
			{
				parameters = MakeQueryParameters(dataElements);
				if (queryAction != null && queryAction != QueryUIAction.Empty)
				{
					query = new ScpiQuery(enumParameter != null ? new ScpiParameter[] { enumParameter } : null, queryAction, parameters);
				}
				if (commandAction != null && commandAction != CommandUIAction.Empty)
				{
					command = new ScpiCommand(parameters, commandAction);
				}
			}
			return parameters;
		}

		/// <summary>
		/// One SCPI parameter per element, by its kind; null entries and elements of no SCPI kind
		/// give none.
		/// </summary>
		public static ScpiParameter[] MakeQueryParameters(DataElement[] dataElements)
		{
			List<ScpiParameter> result = new List<ScpiParameter>();
			if (dataElements == null)
				return result.ToArray();
			foreach (DataElement element in dataElements)
			{
				if (element is IntDataElement)
					result.Add(new ScpiNumericParameter<int>((IntDataElement)element));
				else if (element is DoubleDataElement)
					result.Add(new ScpiNumericParameter<double>((DoubleDataElement)element));
				else if (element is StringDataElement)
					result.Add(new StringParameter((StringDataElement)element));
				else if (element is BooleanDataElement)
					result.Add(new BooleanParameter((BooleanDataElement)element));
				else if (element is EnumDataElement)
					result.Add(new EnumParameter((EnumDataElement)element));
				else if (element is NondecimalDataElement)
					result.Add(new NondecimalParameter((NondecimalDataElement)element, NondecimalBase.Hex));
				else if (element is ListDataElement)
					result.Add(new BlockParameter((ListDataElement)element));
			}
			return result.ToArray();
		}
	}
}
