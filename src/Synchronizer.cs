/*
 * Drives a group of signal generators, given by address, through a restart in a fixed order. The
 * running application is switched off, RF settings are applied, the application is switched back
 * on, and a final trigger goes to the first unit. Subclasses supply the settings and trigger by
 * overriding Setup and Trig, which do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Agilent.SS.Framework
{
	public class Synchronizer
	{
		public Synchronizer()
		{
		}

		private string name;

		public string Name
		{ 
			get { return name; }
			set { name = value; }
		}
		
		public virtual void Synchronize(IEnumerable<string> addresses)
		{
			Synchronize(addresses, this.Name);
		}

		/// <summary>
		/// Needs at least two addresses, and every generator opened from them is closed in the
		/// finally block even when a step throws.
		/// </summary>
		protected virtual void Synchronize(IEnumerable<string> addresses, string applicationName)
		{
			if (addresses == null) throw new ArgumentNullException("addresses");
			if (addresses.Count() < 2) throw new ArgumentException("Two or more instrumented should be used.");
			
			var sgArray = addresses.Select(x => new SignalGenerator(x)).ToArray();
			try
			{
				var resources = InitializeResources(sgArray);
				var isAllMxgB = resources.All(x => x.Family == HardwareFamily.MxgB && x.Options.Contains("660"));
				
				
				// With no name given, an active ARB state on the first generator selects "ARB".
				// Failing that, the current list waveform name is used when the required
				// conditions hold on every unit and each unit's list contains it. Otherwise the
				// name stays empty and SetApplicationState does nothing.
				if (string.IsNullOrEmpty(applicationName))
				{
					var arbState = sgArray[0].Query("SOURce:RADio:ARB:STATe?");
					if (arbState == "1")
					{
						applicationName = "ARB";
					}
					else if (isAllMxgB)
					{
						// can [:SOUR]:RAD:LIST:CURR to get listwaveform filename
						var allHasLicense660 = sgArray.All(x => x.Query("DIAG:APP:CONN?") == "1");
						if (allHasLicense660) // has  license
						{
							var current = sgArray[0].Query(":SOUR:RAD:LIST:CURR?").Trim('"');
							if (!string.IsNullOrEmpty(current))
							{
								if (sgArray.All(x => x.Query(":SOUR:RAD:LIST:ALL?").Contains(current)))
								{
									applicationName = current;
								}
							}
						}
					}
				}
				
				// Turn the application off firstly
				SetApplicationState(sgArray, applicationName, false);

				// Change RF settings
				Setup(sgArray);

				// Turn the application on
				SetApplicationState(sgArray, applicationName, true);

				// last trig
				Trig(sgArray[0]);
			}
			finally
			{
				for (int i = 0; i < sgArray.Length; i++)
				{
					sgArray[i].Close();
				}
			}
		}

		public virtual void Setup(SignalGenerator[] sgArray)
		{
			
		}
		
		/// <summary>
		/// For "ARB" and true the command is "SOURce:RADio:ARB:STATe 1". Units are handled in turn:
		/// an *OPC? query waits for pending work, then the command is sent. A second *OPC? with a
		/// far larger timeout argument follows before moving on.
		/// </summary>
		public virtual void SetApplicationState(SignalGenerator[] sgArray, string applicationName, bool value)
		{
			if (string.IsNullOrEmpty(applicationName)) return;

			string command = string.Format(CultureInfo.InvariantCulture, "SOURce:RADio:{0}:STATe {1}", applicationName, value ? 1 : 0);
			
			for (int i = 0; i < sgArray.Length; i++)
			{
				sgArray[i].Query("*OPC?", 5000);
				sgArray[i].Send(command);
				sgArray[i].Query("*OPC?", 300000);
			}
		}

		public virtual void Trig(SignalGenerator sg)
		{
		}

		/// <summary>
		/// Index follows array order, so resource 0 belongs to the first address, which
		/// ClearSyncMode treats as master.
		/// </summary>
		protected static HardwareResource[] InitializeResources(SignalGenerator[] sgArray)
		{
			var resources = sgArray.Select(x => x.HardwareResource).ToArray();
			for (int i = 0; i < resources.Length; i++)
			{
				resources[i].Index = i;
				if (!resources[i].Connected) resources[i].UpdateConnection(sgArray[i]);
			}
			return resources;
		}
		
		/// <summary>
		/// With three resources and two connected, the message reports one instrument; with only
		/// one connected, it reports several.
		/// </summary>
		protected virtual void Check(HardwareResource[] resources)
		{
			if (resources == null) throw new ArgumentNullException("resources");
			if (resources.Length < 2 || resources.Any(x => x == null)) throw new ArgumentException("Multiple instruments are required.", "resources");

			var connectedCount = resources.Where(x => x.Connected).Count();
			if (resources.Length - connectedCount == 1) throw new InstrumentNotConnectedException("One instrument is not connected.");
			if (resources.Length - connectedCount > 1) throw new InstrumentNotConnectedException("The instruments are not connected.");
			
			for(int i = 0; i < resources.Length; i++)
			{
				resources[i].Index = i;
				if (resources[i].Family == HardwareFamily.Ext
					|| resources[i].Family == HardwareFamily.Pxb
					|| resources[i].Family == HardwareFamily.Other)
				{
					string message = string.Format(CultureInfo.InvariantCulture, "{0} is not supported.", resources[i].ModelNumber);
					throw new InvalidInstrumentException(message);
				}
			}
		}

		public virtual void ClearSyncMode(SignalGenerator[] sgArray)
		{
			if (sgArray == null) throw new ArgumentNullException("sgArray");

			foreach (var sg in sgArray)
			{
				if (string.IsNullOrEmpty(sg.Address))
					continue;

				if (sg.HardwareResource.Connected == false)
					continue;
				
				var family = sg.HardwareResource.Family;

				// sync for getting slaves
				#region masterSyncConnected
				if (family == HardwareFamily.Vxt2 && sg.HardwareResource.Index == 0)
				{
					string text = sg.Query("SOUR:SYNC:CONN?");
					if (text.EndsWith("1", StringComparison.Ordinal))
					{
						sg.Send("SOURce:SYNC:STOP");
					}
				}
				#endregion

				#region We may need to turn arb state off now
				if (sg.HardwareResource.Family == HardwareFamily.Vsg
					|| sg.HardwareResource.Family == HardwareFamily.Mxg
					|| sg.HardwareResource.Family == HardwareFamily.MxgB
					|| sg.HardwareResource.Family == HardwareFamily.Vxt2)
					sg.Send("SOURce:RADio:ARB:STATe OFF");
				#endregion

				#region MBSync close
				if (family == HardwareFamily.MxgB || family == HardwareFamily.Mxg)
				{
					sg.Send("SOURce:RADio:ARB:MBSync OFF");
					sg.Send("SOURce:RADio:ARB:MBSync:SREFerence 1");
					if (family == HardwareFamily.MxgB)
						sg.Send("SOURce:RADio:ARB:MBSync:NASL 0");
					sg.Send("SOURce:RADio:ARB:MBSync:NSLaves 1");
				}
				#endregion
			}
		}

	}
}
