using System;
using System.Collections;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// A collection of carriers.
	/// </summary>
	[Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class CarrierCollection : CollectionBase
	{
		/// <summary>
		/// Creates an instance.
		/// </summary>
		public CarrierCollection()
		{
		}

		/// <summary>
		/// Creates an instance contained carriers.
		/// </summary>
		/// <param name="carriers">A collection of carriers.</param>
		public CarrierCollection( Carrier[] carriers ) 
			: this()
		{
			// A null array throws, while any null element inside it is still added because only
			// Add checks for null.
			if( carriers == null ) throw new ArgumentNullException( "carriers" );
			foreach( Carrier c in carriers )
				this.List.Add( c );
		}

		/// <summary>
		/// Adds a carrier to the collection.
		/// </summary>
		/// <param name="carrier">The carrier to add.</param>
		public virtual void Add( Carrier carrier )
		{
			if( carrier == null ) throw new ArgumentNullException( "carrier" );
			this.List.Add( carrier );
		}
		
		/// <summary>
		/// Gets a carrier.
		/// </summary>
		public Carrier this[ int index ]
		{
			get
			{
				// An index out of range returns null instead of throwing, so callers have to check
				// the result.
				if( index < 0 ) return null;
				if( index >= this.List.Count ) return null;
				// The "as" cast gives null for any stored item that is not a Carrier.
				return this.List[ index ] as Carrier;
			}
		}
	}
}
