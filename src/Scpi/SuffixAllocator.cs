/*
 * Keeps one shared instance that sets numeric suffix ranges on SCPI nodes. Allocate finds or
 * creates the node at the given name with ":X" appended, then gives it a suffix whose maximum is
 * count. It replaces the suffix only when none exists yet or when the existing maximum differs
 * from count.
 */
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.SS.Framework.Scpi
{
	/// <summary>
	/// Manager class for suffix,node name
	/// </summary>
	public class SuffixAllocator : FeatureScpiBuilder
	{
		private static readonly object lockHelper = new object();
		private static SuffixAllocator instance = null;

		private SuffixAllocator()
		{
		}

		public static SuffixAllocator Instance
		{
			get
			{
				// The lock, with a second null check inside it, lets only one thread create the
				// instance when several threads find it unset at once.
				if (instance == null)
				{
					lock (lockHelper)
					{
						if (instance == null)
						{
							instance = new SuffixAllocator();
						}
					}
				}

				return instance;
			}
		}

		#region IFeatureSpecificScpi Members
		public void Allocate(string scpiName, int count)
		{
			ScpiNode node = FindOrCreateAnchor(scpiName + ":X");

			if (node.NumericSuffix == null)
			{
				IntDataElement varDataElement = new IntDataElement(1, (NumericConstraint)1, (NumericConstraint)count);
				node.NumericSuffix = new NumericSuffixDataElement(varDataElement);
			}
			else
			{
				if (node.NumericSuffix.MaxValue != count)
				{
					IntDataElement varDataElement = new IntDataElement(1, (NumericConstraint)1, (NumericConstraint)count);
					node.NumericSuffix = new NumericSuffixDataElement(varDataElement);
				}
			}
		}

		public override void AddFeatureScpiToEngine()
		{
		}
		#endregion
	}
}
