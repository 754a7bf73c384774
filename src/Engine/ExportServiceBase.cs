/*
 * Abstract hook that exports a Waveform; subclasses decide how.
 */
namespace Agilent.SS.Framework.Engine
{
    public abstract class ExportServiceBase
    {
        public abstract void Export(Waveform waveform);
    }
}
