/*
 * Forwards intercepted calls to a settings provider before and after each call, and tags the
 * context with action flags picked from the method name. SettingsProvider must be set before any
 * intercepted call, because neither hook checks it for null.
 */
using System;

namespace Agilent.SS.Framework
{
    using Framework.DynamicProxy;

    public class AppInterceptor : InterceptorBase
    {
        private ISettingProvider setting;
        public ISettingProvider SettingsProvider
        {
            get { return setting; }
            set { setting = value; }
        }

        protected override void PreInvoke(MethodContext context)
        {
            this.SettingsProvider.BeforeSettingChange(context);
        }

        protected override void PostInvoke(MethodContext context)
        {
            // Default is set first, so a null method or a name with no listed prefix keeps it;
            // "DuplicateTrace" gets RefreshUI and "RemoveMarker" gets the five combined flags.
            context.ActionFlags = ActionFlags.Default;
            if (context.Method != null)
            {
                string methodName = context.Method.Name;
                if (methodName.StartsWith("Add", StringComparison.Ordinal)
                    || methodName.StartsWith("Duplicate", StringComparison.Ordinal))
                {
                    context.ActionFlags = ActionFlags.RefreshUI;
                }
                else if (methodName.StartsWith("Remove", StringComparison.Ordinal))
                {
                    context.ActionFlags = ActionFlags.DoCouplings | 
                        ActionFlags.UpdateActiveControl | ActionFlags.BuildGuiTree 
                        | ActionFlags.BuildScpiTree | ActionFlags.ClearClosedSettings;
                }
            }
            this.SettingsProvider.ProcessSettingChange(context);
        }
    }
}
