/*
 * Holds event-name constants; the private constructor blocks instances.
 */
namespace Agilent.SS.Framework
{
	public sealed class EventNames
	{
		public const string ConfigurationCompleted = "ConfigurationCompleted";
		private EventNames()
		{
		}
	}
}
