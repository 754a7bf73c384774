using System.ComponentModel;
using System.Reflection;
using System.Collections.ObjectModel;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// This class defines the initial state declaration and sequence 
    /// file structure.
    /// </summary>
    /// <remarks>
    /// This class is the main container of initial state declaration informations - 
    /// the sequence name. It also gives a 
    /// collection of objects of WaveformSetup type. 
    /// </remarks>
	[System.Reflection.Obfuscation(Exclude=true)]
    public class Sequence : Settings
    {
        /// <summary>
        /// The DefaultValue attribute on SequenceName uses this same constant, so the two always
        /// agree.
        /// </summary>
        private const string SequenceName_Default = "A sequence.";
        private string sequenceName;
        /// <summary>
        /// The segment order in this collection is the order of the sequence table, and the indexes
        /// used by AddSegment and RemoveSegment refer to it.
        /// </summary>
        private Collection<WaveformSetup> segments = new Collection<WaveformSetup>();

        /// <summary>
        ///  Default consturctor of the object. Initialize the member fields.
        /// </summary>
        /// <remarks>
        ///  This default constructor has no argument.
        /// </remarks>
        public Sequence()
        {
            SequenceName = SequenceName_Default;
        }

        /// <summary>
        ///  Gets or sets the sequence name.
        /// </summary>
        /// <remarks>
        ///  This string is to id the sequence.
        /// </remarks>
        [ScpiNodeName("NAME")]
        [DefaultValue(SequenceName_Default)]
        public virtual string SequenceName
        {
            get { return sequenceName; }
            set { sequenceName = value; }
        }

        /// <summary>
        ///  Gets or sets a collection of Waveform setups.
        /// </summary>
        /// <remarks>
        ///  A collection type is custom defined class type object that contains a WaveformSetup
        ///  object in each entry.
        /// </remarks>
		[Browsable(false)]
        [ScpiNodeName("WFM")]
        public virtual Collection<WaveformSetup> Segments
        {
            get { return segments; }
            // The setter replaces the whole collection, so a reference to the old collection
            // obtained earlier no longer reflects the sequence.
            set { segments = value; }
        }

        /// <summary>
        /// Add a segment to the sequence table.
        /// </summary>
        /// <returns>
        /// Returns the index of the newly added segment
        /// </returns>
        [DisplayName("Add a WFM")]
        public virtual int AddSegment()
        {
            Segments.Add(new WaveformSetup());
            // Segments are always appended at the end, so the new index equals the previous count.
            // For example, adding to 3 segments returns 3.
            return Segments.Count - 1;
        }

        /// <summary>
        /// Remove a segment from the sequence table.
        /// </summary>
        /// <param name="index">Zero-based index of the segment to remove</param>
        [DisplayName("Remove a WFM")]
        public virtual void RemoveSegment(int index)
        {
            // An index outside 0 to Count - 1 throws ArgumentOutOfRangeException, and the segments
            // after the removed one shift down by one.
            Segments.RemoveAt(index);
        }
    }
}
