/*
 * Drives a property grid, passed in as IComponent, through reflection: it selects one or several
 * objects behind proxy descriptors, sizes the description pane, and reads or moves the label
 * splitter. The reflective invokers are created on first use from the runtime type of the grid, or
 * of the child control involved, and kept in static fields for all later calls. The
 * ITypeDescriptorContext helpers work in the other direction, turning the instance a grid hands to
 * editors and converters back into the real component, its proxy parents or its settings provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using Agilent.SS.Framework.DynamicProxy;

namespace Agilent.SS.Framework
{
    public static class PropertyGridExtensions
    {
        /// <summary>
        /// Each invoker is built once from the first grid or child control seen, and later calls
        /// reuse it whatever instance is passed.
        /// </summary>
        private static PropertyInvoker s_ControlsInvoker;
        private static PropertyInvoker s_LinesInvoker;
        private static PropertyInvoker s_userSizedInvoker;
        private static InvokerBase s_MoveSplitterToInvoker;
        private static PropertyInvoker s_labelWidthInvoker;
        private static PropertyInvoker s_SelectedObjectInvoker;
        private static InvokerBase s_RefreshInvoker;

        #region SelectObject

        public static void SelectObject(this IComponent propertyGrid, PropertyGridFilter[] filters, Object[] targets)
        {
            DoSelection(propertyGrid, filters, targets);

        }
        public static void SelectObject(this IComponent propertyGrid, Func<BasePropertyDescriptor, bool>[] visibleDelegates, Object[] targets)
        {
            // A null delegate array selects without filters; otherwise each delegate becomes one
            // filter, matched to the targets by index.
            PropertyGridFilter[] filters = null;
            if (visibleDelegates != null)
            {
                var filtersIE = visibleDelegates.Select(func => new PropertyGridFilter(func));
                filters = filtersIE.ToArray();
            }
            DoSelection(propertyGrid, filters, targets);
        }
        public static void SelectObject(this IComponent propertyGrid, PropertyGridFilter filter, object target)
        {
            DoSelection(propertyGrid, new[] { filter }, new object[] { target });
        }
        public static void SelectObject(this IComponent propertyGrid, Func<BasePropertyDescriptor, bool> visibleFunc, object target)
        {
            DoSelection(propertyGrid, new[] { new PropertyGridFilter(visibleFunc) }, new object[] { target });
        }
        public static void SelectObject(this IComponent propertyGrid, params Object[] target)
        {
            DoSelection(propertyGrid, null, target);

        }
        #endregion

        public static void SetDescriptionWindowSize(this IComponent propertyGrid, int size)
        {
            if (propertyGrid == null) throw new ArgumentNullException("propertyGrid");

            InitializeControlsInvoker(propertyGrid);

            var controls = s_ControlsInvoker.GetValue(propertyGrid) as ICollection;
            // Picks the child control whose runtime type name is DocComment; First throws
            // InvalidOperationException if there is none.
            var docComment = controls.Cast<object>().First(c => c.GetType().Name.Equals("DocComment"));

            if (docComment != null)
            {
                var docCommentType = docComment.GetType();
                if (s_LinesInvoker == null) s_LinesInvoker = PropertyItem.CreateInvoker(typeof(FieldPropertyInvoker<,>), docCommentType, typeof(int), "Lines");
                s_LinesInvoker.SetValue(docComment, size);
                if (s_userSizedInvoker == null) s_userSizedInvoker = PropertyItem.CreateInvoker(typeof(FieldPropertyInvoker<,>), docCommentType, typeof(bool), "userSized");
                s_userSizedInvoker.SetValue(docComment, true);
            }
        }
        private static void InitializeControlsInvoker(IComponent propertyGrid)
        {
            if (s_ControlsInvoker == null)
            {
                // Reads the grid's Controls value once, only to learn its runtime type, which the
                // invoker needs.
                object controlsProp = Function.GetProperty(propertyGrid, "Controls");

                var controls = controlsProp.GetType();
                s_ControlsInvoker = PropertyItem.CreateInvoker(typeof(FieldPropertyInvoker<,>), propertyGrid.GetType(), controls, "Controls");
            }
        }

        public static void SetLabelWidth(this IComponent propertyGrid, int width)
        {
            if (propertyGrid == null) throw new ArgumentNullException("propertyGrid");

            InitializeControlsInvoker(propertyGrid);

            var controls = s_ControlsInvoker.GetValue(propertyGrid) as ICollection;
            var gridView = controls.Cast<object>().First(c => c.GetType().Name.Equals("PropertyGridView"));

            // GetLabelWidth reads the labelWidth field of the same PropertyGridView child, so the
            // setter and getter work on one control.
            if (s_MoveSplitterToInvoker == null) s_MoveSplitterToInvoker = MethodItem.CreateInvoker(gridView.GetType().GetMethod("MoveSplitterTo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance), new[] { typeof(int) });
            s_MoveSplitterToInvoker.Invoke(gridView, width);
        }

        public static int GetLabelWidth(this IComponent propertyGrid)
        {
            if (propertyGrid == null) throw new ArgumentNullException("propertyGrid");

            InitializeControlsInvoker(propertyGrid);

            var controls = s_ControlsInvoker.GetValue(propertyGrid) as ICollection;
            var gridView = controls.Cast<object>().First(c => c.GetType().Name.Equals("PropertyGridView"));

            if (s_labelWidthInvoker == null) s_labelWidthInvoker = PropertyItem.CreateInvoker(typeof(FieldPropertyInvoker<,>), gridView.GetType(), typeof(int), "labelWidth");
            int labelWidth = (int)s_labelWidthInvoker.GetValue(gridView);
            return labelWidth;
        }

        private static void DoSelection(IComponent propertyGrid, PropertyGridFilter[] filters, object[] targets)
        {
            if (propertyGrid == null) throw new ArgumentNullException("propertyGrid");
            // Only an exact runtime type name of PropertyGrid is accepted, so a subclass of the
            // grid is rejected.
            if (propertyGrid.GetType().Name != "PropertyGrid") throw new ArgumentOutOfRangeException("propertyGrid");
            if (targets == null) throw new ArgumentNullException("targets");
            if (targets.Length == 0) throw new ArgumentOutOfRangeException("targets");

            if (s_SelectedObjectInvoker == null) s_SelectedObjectInvoker = PropertyItem.CreateInvoker(typeof(FieldPropertyInvoker<,>), propertyGrid.GetType(), typeof(Object), "SelectedObject");
            if (s_RefreshInvoker == null) s_RefreshInvoker = MethodItem.CreateInvoker(propertyGrid.GetType().GetMethod("Refresh"), TypeItem.emptyTypes);
            // One target is shown through a ProxyTypeDescriptor and several through a
            // MultiProxyTypeDescriptor. Either way, reselecting the same objects only refreshes
            // the grid instead of building a new descriptor.
            if (targets.Length == 1)
            {
                var p = s_SelectedObjectInvoker.GetValue(propertyGrid) as ProxyTypeDescriptor;

                if (p != null && ReferenceEquals(p.Target, targets[0]))
                {
                    s_RefreshInvoker.Invoke(propertyGrid);
                }
                else
                {
                    // The grid is given a fresh placeholder object before the new proxy, so it
                    // never goes directly from one proxy selection to the next.
                    s_SelectedObjectInvoker.SetValue(propertyGrid, new Object());

                    // Only the first filter is used for a single target; a null or empty array
                    // means no filter.
                    var filter = filters != null && filters.Length > 0 ? filters[0] : null;
                    s_SelectedObjectInvoker.SetValue(propertyGrid, new ProxyTypeDescriptor(filter, targets[0]));
                }
            }
            else
            {
                var p = s_SelectedObjectInvoker.GetValue(propertyGrid) as MultiProxyTypeDescriptor;
                bool isTheSame = false;
                if (p != null && p.Targets.Length == targets.Length)
                {
                    // Targets are compared by reference and position, so the same objects in a
                    // different order count as a new selection.
                    isTheSame = Enumerable.Range(0, targets.Length).All(i => ReferenceEquals(p.Targets[i], targets[i]));                  
                }
                if (isTheSame)
                {
                    s_RefreshInvoker.Invoke(propertyGrid);
                }
                else
                {
                    s_SelectedObjectInvoker.SetValue(propertyGrid, new Object());
                    // MultiProxyTypeDescriptor throws ArgumentOutOfRangeException when a filter
                    // array is given whose length differs from the target count.
                    s_SelectedObjectInvoker.SetValue(propertyGrid, new MultiProxyTypeDescriptor(filters, targets));
                }
            }
        }

        public static Object FindComponent(this ITypeDescriptorContext context)
        {
            if (context == null)
                return null;

            // A plain instance is returned as it is, and a single proxy yields its Target. A multi
            // proxy yields the owner of the property being edited, which relies on the owners
            // recorded by its GetProperties.
            Object instance = context.Instance;
            var p = context.Instance as ProxyTypeDescriptor;
            var p1 = context.Instance as MultiProxyTypeDescriptor;
            if (p != null)
            {
                instance = p.Target;
            }
            else if (p1 != null)
            {
                instance = p1.GetPropertyOwner(context.PropertyDescriptor);
            }

            return instance;
        }

        public static Object FindComponentParent(this ITypeDescriptorContext context)
        {
            return FindComponentParent(context, 1);
        }
        /// <summary>
        /// Level 0 returns the component itself when it is an IProxyTargetProvider, and each
        /// further level steps once through GetParentProxy. The result is null if the component is
        /// not a provider, or if GetParentProxy returns null before the level is used up.
        /// </summary>
        public static Object FindComponentParent(this ITypeDescriptorContext context, int level)
        {
            if (level < 0) throw new ArgumentOutOfRangeException("level");
            var instance = context.FindComponent() as Framework.DynamicProxy.IProxyTargetProvider;
            while (level > 0 && instance != null)
            {
                instance = instance.GetParentProxy();
                level--;
            }
            return instance;
        }
        /// <summary>
        /// Returns the SettingsProvider of the component's interceptor only when the component is
        /// an IProxyTargetProvider whose interceptor is an AppInterceptor; otherwise it returns
        /// null.
        /// </summary>
        public static Object FindAppSettingProvider(this ITypeDescriptorContext context)
        {
            var instance = context.FindComponent() as Framework.DynamicProxy.IProxyTargetProvider;
            if (instance != null)
            {
                var interceptor = instance.GetInterceptor() as AppInterceptor;
                if (interceptor != null)
                {
                    var provider = interceptor.SettingsProvider;
                    if (provider != null)
                        return provider;
                }
            }
            return null;
        }
    }



}
