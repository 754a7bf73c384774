using System;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Provides methods for copy/clone Settings objects.
	/// </summary>
	public static class SettingsExtensions
	{
		/// <summary>
		/// Makes a new instance of a settings object and copy 
		/// all value and object type properties to it.
		/// </summary>
		/// <typeparam name="T"> A Settings derived type that the source settings object belongs to. </typeparam>
		/// <param name="settings"> A source Settings object. </param>
		/// <returns> A new instance of the settings object. </returns>
		public static T Copy<T>(this T settings) where T : MarshalByRefObject
		{
			if (settings == null)
				throw new ArgumentNullException("settings");


			//Caution to remote object
			T newSettings = ReflectionCache.CreateInstance(settings.GetType()) as T;
			if (newSettings != null)
				Function.CopyProperty(settings, newSettings);

			return newSettings;
		}

		public static T Target<T>(this T settings) where T : MarshalByRefObject
		{
			// Objects that are not proxy target providers are returned unchanged.
			DynamicProxy.IProxyTargetProvider instance = settings as DynamicProxy.IProxyTargetProvider;
			if (instance == null)
				return settings;

			return instance.GetProxyTarget() as T;
		}

		public static void DisableNonRuntimeSettings(this Settings settingObject, MethodContext context)
		{
			string[] runtimeGroups = context.GetRuntimeParameterGroup(settingObject);
			// The current read-only groups are saved on the object first, because the next call
			// makes everything read-only and Enable restores from this saved list.
			settingObject.ReadOnlyGroup = context.GetReadOnlyGroup(settingObject);
			// Everything is locked first and then each runtime group is reopened; reversing the
			// order would relock the runtime groups.
			context.SetGroupReadOnly(settingObject, "", true);
			if (runtimeGroups != null && runtimeGroups.Length > 0)
			{
				foreach (string s in runtimeGroups)
				{
					// Empty group names are skipped so that they do not repeat the whole-object
					// call.
					if (s == string.Empty)
					{
						continue;
					}
					context.SetReadOnly(settingObject, s, false);
				}
			}
		}

		public static void EnableNonRuntimeSettings(this Settings settingObject, MethodContext context)
		{
			// Unlocking everything before reapplying the saved groups keeps the groups that were
			// read-only before Disable locked.
			context.SetGroupReadOnly(settingObject, "", false);
			string[] previousReadOnlyGroup = settingObject.ReadOnlyGroup;
			if (previousReadOnlyGroup != null && previousReadOnlyGroup.Length > 0)
			{
				foreach (string s in previousReadOnlyGroup)
				{
					if (s == string.Empty)
					{
						continue;
					}
					context.SetReadOnly(settingObject, s, true);
				}
			}
		}
	}
}
