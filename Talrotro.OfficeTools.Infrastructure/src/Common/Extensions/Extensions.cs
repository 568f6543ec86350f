/*
 * Shared extension helpers for COM release, typed array copies, string-to-type conversion,
 * null-tolerant comparison, reflection-based property setters, window-to-process lookup, WPF
 * parent searches, exception logging and weak delegates. ApplySetters relies on GetValue to
 * convert each setter string before assigning it. Every Log overload ends in InfrastructureLogger
 * at Error level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using Talrotro.OfficeTools.Infrastructure.Common.Configuration;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;

namespace Talrotro.OfficeTools.Infrastructure.Common.Extensions
{
    public static class Extensions
    {
        static readonly IFormatterConverter FormatterConverter = new FormatterConverter();

        public static void Release(this object comObject)
        {
            // Null and non-COM objects are ignored, so callers may pass any object.
            if(comObject == null || !Marshal.IsComObject(comObject)) return;
            try
            {
                int refCount;
                // Calls ReleaseComObject until the returned count is zero or below, so every
                // reference held on this wrapper is dropped rather than just one. A negative count
                // is logged as a warning and ends the loop.
                do
                {
                    refCount = Marshal.ReleaseComObject(comObject);

                    if (refCount < 0)
                        InfrastructureLogger.SafeWrite(TraceLevel.Warning, "COM object reference count was negative");

                } while (refCount > 0);
            }
            catch (Exception e)
            {
                e.Log(MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Casts each element to T, so a mismatch throws InvalidCastException. A null sequence
        /// gives an empty array.
        /// </summary>
        public static T[] ToArray<T>(this IEnumerable enumerable)
        {
            var list = new List<T>();

            if (enumerable != null)
            {
                foreach (object item in enumerable)
                {
                    list.Add((T)item);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Converts through the shared FormatterConverter; for example, "5" with typeof(int) yields
        /// the boxed int 5.
        /// </summary>
        public static object GetValue(this Type type, string valueString)
        {
            return FormatterConverter.Convert(valueString, type);
        }

        /// <summary>
        /// Null and empty count as equal, so null against "" gives 0. Any other pair goes to
        /// string.Compare, which orders null before any string.
        /// </summary>
        public static int Compare(this string str1, string str2)
        {
            return string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2)
                ? 0 
                : string.Compare(str1, str2);
        }

        /// <summary>
        /// Looks up each setter's Property as a public property of the object's runtime type and
        /// assigns its converted Value. Blank names and unknown properties are skipped silently.
        /// OnAppliedSetter is raised once, after the loop, and only if at least one property was
        /// set.
        /// </summary>
        public static void ApplySetters(this object obj, IEnumerable<PropertySetter> setters)
        {
            if (obj == null || setters == null)
                return;

            Type type = obj.GetType();
            bool hasChanges = false;

            foreach (var setter in setters)
            {
                if(string.IsNullOrEmpty(setter.Property))
                    continue;

                var property = type.GetProperty(setter.Property);

                if(property == null)
                    continue;

                // A conversion or setter exception propagates from here. Properties set earlier
                // stay assigned, and no notification is sent.
                var value = property.PropertyType.GetValue(setter.Value);

                property.SetValue(obj, value, null);

                hasChanges = true;
            }

            if (hasChanges)
            {
                var appliedObj = obj as IAppliedSetterNotification;

                if (appliedObj != null)
                    appliedObj.OnAppliedSetter();
            }
        }
        
        /// <summary>
        /// Compares the handle only with each process's MainWindowHandle, so a handle that is no
        /// process's main window throws InvalidOperationException.
        /// </summary>
        public static uint GetWindowThreadProcessId(this IntPtr hwndOwner) 
        {
            foreach (var process in Process.GetProcesses())
            {
                if(process.MainWindowHandle == hwndOwner)
                {
                    return (uint)process.Id;
                }
            }
            
            throw new InvalidOperationException("Can not get process id from hwnd");
        }

        /// <summary>
        /// The walk starts at obj itself, so an obj that is already a T is returned as is. If
        /// GetParent throws, the walk stops and null is returned, just as when the root is passed.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            Type type = typeof(T);
            while (obj != null && !type.IsInstanceOfType(obj))
            {
                try
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                catch
                {
                    obj = null;
                }
            }

            return (T)obj;
        }

        /// <summary>
        /// Same walk as GetVisualParent, but it follows logical parents.
        /// </summary>
        public static T GetLogicalParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            Type type = typeof(T);
            while (obj != null && !type.IsInstanceOfType(obj))
            {
                try
                {
                    obj = LogicalTreeHelper.GetParent(obj);
                }
                catch
                {
                    obj = null;
                }
            }

            return (T)obj;
        }

        /// <summary>
        /// The logical tree is searched only when the visual search returns null.
        /// </summary>
        public static T GetVisualOrLogicalParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            var visualParent = GetVisualParent<T>(obj);
            if (visualParent == null)
                visualParent = GetLogicalParent<T>(obj);
            return visualParent;
        }

        public static void Log(this Exception ex, MethodBase method)
        {
            // Produces a message such as "Extensions.Release Exception Log". A null method gives
            // an empty message.
            string message = method != null ? method.DeclaringType.Name + "." + method.Name + " Exception Log" : "";
            Log(ex, message);
        }

        public static void Log(this Exception ex, MethodBase method, string callerMessage)
        {
            // With a method, the caller text is appended in parentheses. Without one, the caller
            // text alone is used, and null becomes empty.
            string message = method != null ? method.DeclaringType.Name + "." + method.Name + " Exception Log (" + callerMessage + ")" : callerMessage ?? string.Empty;
            Log(ex, message);
        }

        /// <summary>
        /// Null exceptions are dropped. Others are written at Error level, so they appear unless
        /// the logger level is Off.
        /// </summary>
        public static void Log(this Exception ex, string message)
        {
            if (ex == null)
                return;

            InfrastructureLogger.SafeWrite(TraceLevel.Error, message, ex);
        }

        /// <summary>
        /// Invokes an Action&lt;object&gt; while holding its target only through a WeakReference,
        /// so the delegate does not keep the target alive. For instance methods it stores an open
        /// delegate that takes the target as its first argument, so T must be the method's
        /// declaring type. A static method's delegate is kept as given.
        /// </summary>
        private class WeakDelegate<T> : IWeakDelegate
        {
            delegate void OpenDelegate(T @this, object parameter);

            readonly Delegate _delegate;
            readonly WeakReference _targetReference;
            readonly MethodInfo _method;

            public WeakDelegate(Action<object> del)
            {
                if (del == null) 
                    throw new ArgumentNullException("del");

                _method = del.Method;
                _targetReference = new WeakReference(del.Target);

                _delegate = del.Method.IsStatic 
                    ? del 
                    : Delegate.CreateDelegate(typeof(OpenDelegate), null, _method);
            }

            public bool CanInvoke()
            {
                return _method.IsStatic || _targetReference.Target != null;
            }

            /// <summary>
            /// Returns false without calling anything when the instance target has been collected.
            /// Static delegates always run and return true.
            /// </summary>
            public bool Invoke(object parameter)
            {
                var openDel = _delegate as OpenDelegate;
                
                if (openDel != null)
                {
                    var target = (T)_targetReference.Target;

                    if (target == null)
                        return false;

                    openDel(target, parameter);
                }
                else
                    ((Action<object>)_delegate)(parameter);

                return true;
            }

            /// <summary>
            /// Matches when other has the same MethodInfo and the same target instance, read
            /// through the weak reference.
            /// </summary>
            public bool Equals(Delegate other)
            {
                return other != null 
                    && _targetReference.Target == other.Target 
                    && _method == other.Method;
            }
        }

        /// <summary>
        /// Builds a WeakDelegate over del.Method.DeclaringType by reflection and calls its one
        /// public constructor, because T is known only at run time.
        /// </summary>
        public static IWeakDelegate ToWeakDelegate(this Action<object> del)
        {
            return (IWeakDelegate)typeof(WeakDelegate<>)
                .MakeGenericType(del.Method.DeclaringType)
                .GetConstructors()[0]
                .Invoke(new object[] { del });
        }
    }
}
