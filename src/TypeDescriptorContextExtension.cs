/*
 * Resolves the object behind a type-descriptor context by unwrapping proxy descriptors, and climbs
 * its parent proxies.
 */
using System;
using System.ComponentModel;
using Agilent.SS.Framework.DynamicProxy;

namespace Agilent.SS.Framework
{
	public static class TypeDescriptorContextExtension
	{
		public static object FindComponent(this ITypeDescriptorContext context)
		{
			if (context == null) return null;
			object obj = context.Instance;
			ProxyTypeDescriptor pd = context.Instance as ProxyTypeDescriptor;
			MultiProxyTypeDescriptor mpd = context.Instance as MultiProxyTypeDescriptor;
			if (pd != null)
			{
				obj = pd.Target;
			}
			else if (mpd != null)
			{
				// A multi-object descriptor is resolved to the owner of the context's property.
				obj = mpd.GetPropertyOwner(context.PropertyDescriptor);
			}
			return obj;
		}

		public static object FindComponentParent(this ITypeDescriptorContext context)
		{
			return FindComponentParent(context, 1);
		}

		/// <summary>
		/// Level 0 returns the component if it is an IProxyTargetProvider; each further level
		/// climbs one GetParentProxy. The result is null when the component is no provider or a
		/// step yields null.
		/// </summary>
		public static object FindComponentParent(this ITypeDescriptorContext context, int level)
		{
			if (level < 0) throw new ArgumentOutOfRangeException("level");
			IProxyTargetProvider targetProvider = FindComponent(context) as IProxyTargetProvider;
			while (level > 0 && targetProvider != null)
			{
				targetProvider = targetProvider.GetParentProxy();
				level--;
			}
			
			return targetProvider;
		}
	}
}
