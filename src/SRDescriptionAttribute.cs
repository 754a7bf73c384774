/*
 * Treats the description text as a resource key: the first read of Description swaps it for the SR
 * lookup of that key, and later reads return the stored result.
 */
using System;
using System.ComponentModel;

namespace Agilent.SS.Framework
{
	/// <summary>Enables using Text from resources files</summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class SRDescriptionAttribute : DescriptionAttribute
	{
		private bool replaced;


		public SRDescriptionAttribute(string description) : base(description) {}


		public override string Description
		{
			get
			{
				if (!this.replaced)
				{
					this.replaced = true;

					this.DescriptionValue = SR.GetString(base.Description);
				}

				return base.Description;
			}
		}
	}
}
