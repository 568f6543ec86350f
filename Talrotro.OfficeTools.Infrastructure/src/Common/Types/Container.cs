namespace Talrotro.OfficeTools.Infrastructure.Common.Types
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Talrotro.OfficeTools.Infrastructure.Common.Configuration;
    using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
    using Talrotro.OfficeTools.Infrastructure.Common.Extensions;

    /// <summary>
    /// Class that implements IContainer.
    /// - Uses Sorted Registration for Faster look-up.
    /// </summary>
    public sealed class Container : IContainer
    {
        /// <summary>
        /// Registration type
        /// </summary>
        private enum RegistrationType
        {
            Type,
            Instance,
            InstanceType,
            InstanceDelegate,
            Delegate
        }

        /// <summary>
        /// Registration
        /// </summary>
        private class Registration : IComparable, IComparable<Registration>, IEquatable<Registration>
        {
            /// <summary>
            /// Registration type
            /// </summary>
            public readonly Type Type;

            /// <summary>
            /// Registration name
            /// </summary>
            public readonly string Name;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="type"></param>
            /// <param name="name"></param>
            public Registration(Type type, string name)
            {
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }
                this.Type = type;
                this.Name = name;
            }

            /// <summary>
            /// To String
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return string.IsNullOrEmpty(this.Name) ? this.Type.FullName : this.Name + ": " + this.Type.FullName;
            }

            /// <summary>
            /// Compare
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public int CompareTo(Registration other)
            {
                if (other == null)
                {
                    throw new ArgumentNullException("other");
                }
                int typeOrder = this.Type.FullName.Compare(other.Type.FullName);
                int nameOrder = this.Name.Compare(other.Name);
                return typeOrder == 0 ? nameOrder : typeOrder;
            }

            /// <summary>
            /// Compare to
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public int CompareTo(object obj)
            {
                return this.CompareTo((Registration)obj);
            }

            /// <summary>
            /// Equals
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public bool Equals(Registration other)
            {
                return this.CompareTo(other) == 0;
            }
        }

        /// <summary>
        /// Registration value
        /// </summary>
        private sealed class RegistrationValue : Registration
        {
            /// <summary>
            /// Registration type
            /// </summary>
            public readonly RegistrationType RegistrationType;

            /// <summary>
            /// Setters
            /// </summary>
            public readonly IEnumerable<PropertySetter> Setters;

            /// <summary>
            /// Value
            /// </summary>
            public readonly object Value;

            /// <summary>
            /// Returns itself as IDisposable, Null if not
            /// </summary>
            public readonly IDisposable Disposable;

            /// <summary>
            /// If the instance supports disposal
            /// </summary>
            public readonly bool IsDisposable;

            /// <summary>
            /// Constructor with setters
            /// </summary>
            /// <param name="registrationType"></param>
            /// <param name="type"></param>
            /// <param name="name"></param>
            /// <param name="value"></param>
            /// <param name="setters"></param>
            public RegistrationValue(RegistrationType registrationType, Type type, string name, object value, IEnumerable<PropertySetter> setters)
                : this(registrationType, type, name, value)
            {
                this.Setters = setters;
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="registrationType"></param>
            /// <param name="type"></param>
            /// <param name="name"></param>
            /// <param name="value"></param>
            public RegistrationValue(RegistrationType registrationType, Type type, string name, object value)
                : base(type, name)
            {
                this.RegistrationType = registrationType;
                this.Value = value;
                this.Disposable = value as IDisposable;
                this.IsDisposable = this.Disposable != null;
            }
        }

        /// <summary>
        /// The parent container where we can try to fetch classes from, should we not find them in
        /// this container.
        /// </summary>
        private readonly IContainer ParentContainer;

        /// <summary>
        /// Dictionary of all registrations.
        /// </summary>
        private readonly IDictionary<Registration, RegistrationValue> Registrations = new SortedList<Registration, RegistrationValue>();

        /// <summary>
        /// has it been disposed
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Default constructor
        /// </summary>
        public Container()
            : this(null)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentContainer"></param>
        public Container(IContainer parentContainer)
        {
            this.ParentContainer = parentContainer;
            this.RegisterInstance<IContainer>(this);
        }

        #region Unregister

        /// <summary>
        /// Unregister a type with the given name, and optionally dispose it if it is disposable
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="dispose">Whether we should dispose or not</param>
        /// <returns></returns>
        public void Unregister<T>(bool dispose)
        {
            this.Unregister(typeof(T), null, dispose);
        }

        /// <summary>
        /// Unregister a type with the given name, and optionally dispose it if it is disposable
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="name">Optional name</param>
        /// <param name="dispose">Whether we should dispose or not</param>
        public void Unregister<T>(string name, bool dispose)
        {
            this.Unregister(typeof(T), name, dispose);
        }

        /// <summary>
        /// Unregister a type with the given name, and optionally dispose it if it is disposable
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="dispose">Whether we should dispose or not</param>
        /// <returns></returns>
        public void Unregister(Type type, bool dispose)
        {
            this.Unregister(type, null, dispose);
        }

        /// <summary>
        /// Unregister a type with the given name, and optionally dispose it if it is disposable
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="name">Optional name</param>
        /// <param name="dispose">Whether we should dispose or not</param>
        public void Unregister(Type type, string name, bool dispose)
        {
            var registration = new Registration(type, name);

            RegistrationValue existingRegistration;
            if (!this.Registrations.TryGetValue(registration, out existingRegistration))
            {
                return;
            }
            this.Registrations.Remove(registration);
            if (!dispose || existingRegistration.RegistrationType != RegistrationType.Instance)
            {
                return;
            }
            var disposable = existingRegistration.Disposable;
            if (disposable == null)
            {
                return;
            }
            disposable.Dispose();
        }

        #endregion

        #region Register

        /// <summary>
        /// Registers a type of the container, which will be initiated when it's resolved, and reused after that
        /// (singleton). Must be concrete.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="type">instanced type</param>
        /// <returns></returns>
        public void Register<T>(Type type)
        {
            this.Register<T>(null, type);
        }

        /// <summary>
        /// Registers a type of the container, which will be initiated when it's resolved, and reused after that
        /// (singleton). Must be concrete.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="name">Optional name</param>
        /// <param name="type">instanced type</param>
        /// <returns></returns>
        public void Register<T>(string name, Type type)
        {
            this.Register(typeof(T), name, type);
        }

        /// <summary>
        /// Registers a type of the container, which will be initiated when it's resolved, and reused after that
        /// (singleton). Must be concrete.
        /// </summary>
        /// <param name="registerType">type to register</param>
        /// <param name="type">instanced type</param>
        /// <returns></returns>
        public void Register(Type registerType, Type type)
        {
            this.Register(registerType, null, type);
        }

        /// <summary>
        /// Registers a type of the container, which will be initiated when it's resolved, and reused after that
        /// (singleton). Must be concrete.
        /// </summary>
        /// <param name="registerType">type to register</param>
        /// <param name="name">Optional name</param>
        /// <param name="type">instanced type</param>
        /// <returns></returns>
        public void Register(Type registerType, string name, Type type)
        {
            this.Register(registerType, name, type, null);
        }

        /// <summary>
        /// Registers a type of the container, which will be initiated when it's resolved, and reused after that
        /// (singleton). Must be concrete.
        /// </summary>
        /// <param name="registerType">type to register</param>
        /// <param name="name">Optional name</param>
        /// <param name="type">instanced type</param>
        /// <param name="setters">optional setters</param>
        /// <returns></returns>
        public void Register(Type registerType, string name, Type type, IEnumerable<PropertySetter> setters)
        {
            var registration = new RegistrationValue(RegistrationType.Type, registerType, name, type, setters);
            this.Registrations[registration] = registration;
        }

        /// <summary>
        /// Registers an instance, which can be resolved, and will be the same object as parameter instance.
        /// </summary>
        /// <typeparam name="T">Type to register</typeparam>
        /// <param name="instance">concrete instance</param>
        /// <returns></returns>
        public void RegisterInstance<T>(T instance)
        {
            this.RegisterInstance(null, instance);
        }

        /// <summary>
        /// Registers an instance, which can be resolved, and will be the same object as parameter instance.
        /// </summary>
        /// <typeparam name="T">Type to register</typeparam>
        /// <param name="name">Optional name</param>
        /// <param name="instance">concrete instance</param>
        /// <returns></returns>
        public void RegisterInstance<T>(string name, T instance)
        {
            this.RegisterInstance(typeof(T), name, instance);
        }

        /// <summary>
        /// Registers an instance, which can be resolved, and will be the same object as parameter instance.
        /// </summary>
        /// <param name="registerType">type to register</param>
        /// <param name="instance">concrete instance</param>
        /// <returns></returns>
        public void RegisterInstance(Type registerType, object instance)
        {
            this.RegisterInstance(registerType, null, instance);
        }

        /// <summary>
        /// Registers an instance, which can be resolved, and will be the same object as parameter instance.
        /// </summary>
        /// <param name="registerType">type to register</param>
        /// <param name="name">Optional name</param>
        /// <param name="instance">concrete instance</param>
        /// <returns></returns>
        public void RegisterInstance(Type registerType, string name, object instance)
        {
            var registration = new RegistrationValue(RegistrationType.Instance, registerType, name, instance);
            this.Registrations[registration] = registration;
        }

        /// <summary>
        /// Registers a type of the container, which will be initiated as an instance when resolved for the first time,
        /// thereafter all subsequent calls will return the same instance.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="instanceType">Type that should return the instance</param>
        /// <returns></returns>
        public void RegisterInstanceType<T>(Type instanceType)
        {
            this.RegisterInstanceType<T>(null, instanceType);
        }

        /// <summary>
        /// Registers a type of the container, which will be initiated as an instance when resolved for the first time,
        /// thereafter all subsequent calls will return the same instance.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="name">Optional name</param>
        /// <param name="instanceType">Type that should return the instance</param>
        /// <returns></returns>
        public void RegisterInstanceType<T>(string name, Type instanceType)
        {
            this.RegisterInstanceType(typeof(T), name, instanceType);
        }

        /// <summary>
        /// Registers a type of the container, which will be initiated as an instance when resolved for the first time,
        /// thereafter all subsequent calls will return the same instance.
        /// </summary>
        /// <param name="registerType">registered type</param>
        /// <param name="instanceType">Type that should return the instance</param>
        /// <returns></returns>
        public void RegisterInstanceType(Type registerType, Type instanceType)
        {
            this.RegisterInstanceType(registerType, null, instanceType);
        }

        /// <summary>
        /// Registers a type of the container, which will be initiated as an instance when resolved for the first time,
        /// thereafter all subsequent calls will return the same instance.
        /// </summary>
        /// <param name="registerType">registered type</param>
        /// <param name="name">Optional name</param>
        /// <param name="instanceType">Type that should return the instance</param>
        /// <returns></returns>
        public void RegisterInstanceType(Type registerType, string name, Type instanceType)
        {
            this.RegisterInstanceType(registerType, name, instanceType, null);
        }

        /// <summary>
        /// Registers a type of the container, which will be initiated as an instance when resolved for the first time,
        /// thereafter all subsequent calls will return the same instance.
        /// </summary>
        /// <param name="registerType">registered type</param>
        /// <param name="name">Optional name</param>
        /// <param name="instanceType">Type that should return the instance</param>
        /// <param name="setters">optional setters</param>
        /// <returns></returns>
        public void RegisterInstanceType(Type registerType, string name, Type instanceType, IEnumerable<PropertySetter> setters)
        {
            var registration = new RegistrationValue(RegistrationType.InstanceType, registerType, name, instanceType, setters);
            this.Registrations[registration] = registration;
        }

        /// <summary>
        /// Registers a delegate of the container, this delegate will be called every time the type is resolved
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="getInstance">instanced delegate</param>
        /// <returns></returns>
        public void RegisterDelegate<T>(Func<T> getInstance)
        {
            this.RegisterDelegate<T>(null, getInstance);
        }

        /// <summary>
        /// Registers a delegate of the container, this delegate will be called every time the type is resolved
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="name">Optional name</param>
        /// <param name="getInstance">instanced delegate</param>
        /// <returns></returns>
        public void RegisterDelegate<T>(string name, Func<T> getInstance)
        {
            this.RegisterDelegate(typeof(T), name, () => getInstance());
        }

        /// <summary>
        /// Registers a delegate of the container, this delegate will be called every time the type is resolved
        /// </summary>
        /// <param name="registerType">registered type</param>
        /// <param name="getInstance">instanced delegate</param>
        /// <returns></returns>
        public void RegisterDelegate(Type registerType, Func<object> getInstance)
        {
            this.RegisterDelegate(registerType, null, getInstance);
        }

        /// <summary>
        /// Registers a delegate of the container, this delegate will be called every time the type is resolved
        /// </summary>
        /// <param name="registerType">registered type</param>
        /// <param name="name">Optional name</param>
        /// <param name="getInstance">instanced delegate</param>
        /// <returns></returns>
        public void RegisterDelegate(Type registerType, string name, Func<object> getInstance)
        {
            var registration = new RegistrationValue(RegistrationType.Delegate, registerType, name, getInstance);
            this.Registrations[registration] = registration;
        }

        /// <summary>
        /// Registers a delegate of the container, this delegate will be called the first time the type is resolved, and reused thereafter
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="getInstance">instanced delegate</param>
        /// <returns></returns>
        public void RegisterInstanceDelegate<T>(Func<T> getInstance)
        {
            this.RegisterInstanceDelegate<T>(null, getInstance);
        }

        /// <summary>
        /// Registers a delegate of the container, this delegate will be called the first time the type is resolved, and reused thereafter
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="name">Optional name</param>
        /// <param name="getInstance">instanced delegate</param>
        /// <returns></returns>
        public void RegisterInstanceDelegate<T>(string name, Func<T> getInstance)
        {
            this.RegisterInstanceDelegate(typeof(T), name, () => getInstance());
        }

        /// <summary>
        /// Registers a delegate of the container, this delegate will be called the first time the type is resolved, and reused thereafter
        /// </summary>
        /// <param name="registerType">registered type</param>
        /// <param name="getInstance">instanced delegate</param>
        /// <returns></returns>
        public void RegisterInstanceDelegate(Type registerType, Func<object> getInstance)
        {
            this.RegisterInstanceDelegate(registerType, null, getInstance);
        }

        /// <summary>
        /// Registers a delegate of the container, this delegate will be called the first time the type is resolved, and reused thereafter
        /// </summary>
        /// <param name="registerType">registered type</param>
        /// <param name="name">Optional name</param>
        /// <param name="getInstance">instanced delegate</param>
        /// <returns></returns>
        public void RegisterInstanceDelegate(Type registerType, string name, Func<object> getInstance)
        {
            var registration = new RegistrationValue(RegistrationType.InstanceDelegate, registerType, name, getInstance);
            this.Registrations[registration] = registration;
        }

        #endregion

        #region Resolve

        /// <summary>
        /// Resolves a registered type from the container
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <returns></returns>
        public T Resolve<T>()
        {
            return this.Resolve<T>(typeof(T), null);
        }

        /// <summary>
        /// Resolves a registered type from the container
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="name">Optional name</param>
        /// <returns></returns>
        public T Resolve<T>(string name)
        {
            return this.Resolve<T>(typeof(T), name);
        }

        /// <summary>
        /// Resolves a registered type from the container
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="type">The type to resolve, instance will be of T</param>
        /// <returns></returns>
        public T Resolve<T>(Type type)
        {
            return this.Resolve<T>(type, null);
        }

        /// <summary>
        /// Resolves a registered type from the container
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="type">The type to resolve, instance should implement T</param>
        /// <param name="name">Optional name</param>
        /// <returns>Instance of parameter type, should inherit T!</returns>
        public T Resolve<T>(Type type, string name)
        {
            return (T)ResolveType(type, name);
        }

        /// <summary>
        /// Resolves a registered type from the container, generic resolve
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name">Optional name</param>
        /// <returns>Instance of parameter type</returns>
        public object ResolveType(Type type, string name)
        {
            var registration = new Registration(type, name);

            RegistrationValue value;
            if (!this.Registrations.TryGetValue(registration, out value))
            {
                if (this.ParentContainer != null)
                {
                    return this.ParentContainer.ResolveType(type, name);
                }
                throw new ContainerException("Could not resolve " + registration);
            }

            object instance = null;

            if (value.RegistrationType == RegistrationType.Instance)
            {
                instance = value.Value;
            }
            else if (value.RegistrationType == RegistrationType.Type || value.RegistrationType == RegistrationType.InstanceType)
            {
                instance = this.CreateInstance((Type)value.Value, value.Setters);
            }
            else if (value.RegistrationType == RegistrationType.Delegate || value.RegistrationType == RegistrationType.InstanceDelegate)
            {
                instance = ((Func<object>)value.Value)();
            }

            if (value.RegistrationType == RegistrationType.InstanceDelegate ||
                value.RegistrationType == RegistrationType.InstanceType)
            {
                if (name != null && name.Equals("PaneViewContainerForm")){
                     //Need to retain the original type instances for lifetime
                }
                else
                {
                    this.Registrations.Remove(registration);
                    this.RegisterInstance(type, name, instance);
                }
            }

            return instance;
        }

        /// <summary>
        /// Try to resolve value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryResolve<T>(out T value)
        {
            return this.TryResolve<T>(typeof(T), null, out value);
        }

        /// <summary>
        /// Try to resolve value with name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryResolve<T>(string name, out T value)
        {
            return this.TryResolve(typeof(T), name, out value);
        }

        /// <summary>
        /// Try to resolve value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryResolve<T>(Type type, out T value)
        {
            return this.TryResolve(type, null, out value);
        }

        /// <summary>
        /// Try to resolve value with name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryResolve<T>(Type type, string name, out T value)
        {
            try
            {
                value = this.Resolve<T>(type, name);
                return true;
            }
            catch
            {
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// Try to resolve value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T TryResolve<T>()
        {
            return this.TryResolve<T>(typeof(T), null);
        }

        /// <summary>
        /// Try to resolve value with name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public T TryResolve<T>(string name)
        {
            return this.TryResolve<T>(typeof(T), name);
        }

        /// <summary>
        /// Try to resolve value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <returns></returns>
        public T TryResolve<T>(Type type)
        {
            return this.TryResolve<T>(type, null);
        }

        /// <summary>
        /// Try to resolve value with name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public T TryResolve<T>(Type type, string name)
        {
            T value = default(T);
            this.TryResolve(type, name, out value);
            return value;
        }

        #endregion

        #region CreateInstance

        /// <summary>
        /// Build up a new instance withtout registering it. Builds an instance of the type in the type parameter, which should inherit T.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="type">Type to create</param>
        /// <returns></returns>
        public T CreateInstance<T>(Type type)
        {
            return this.CreateInstance<T>(type, null);
        }

        /// <summary>
        /// Build up a new instance withtout registering it. Builds an instance of the type in the type parameter, which should inherit T.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="type">Type to create</param>
        /// <param name="setters">Init setters</param>
        /// <returns></returns>
        public T CreateInstance<T>(Type type, IEnumerable<PropertySetter> setters)
        {
            return (T)this.CreateInstance(type, setters);
        }

        /// <summary>
        /// Build up a new instance withtout registering it. Builds an instance of the type in the type parameter, which should inherit T.
        /// </summary>
        /// <param name="type">Type to create</param>
        /// <param name="setters">Init setters</param>
        /// <returns></returns>
        public object CreateInstance(Type type, IEnumerable<PropertySetter> setters)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            ConstructorInfo emptyCtor = null;
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
            foreach (var constructor in constructors)
            {
                var paramsInfo = constructor.GetParameters();
                if (paramsInfo == null || paramsInfo.Length == 0)
                {
                    emptyCtor = constructor;
                    continue;
                }

                object[] arguments;
                try
                {
                    arguments = paramsInfo.Select(parameter => this.Resolve<object>(parameter.ParameterType, null)).ToArray();
                }
                catch
                {
                    continue;
                }
                try
                {
                    var instance = constructor.Invoke(arguments);
                    instance.ApplySetters(setters);
                    return instance;
                }
                catch (Exception ex)
                {
                    ex.Log(MethodBase.GetCurrentMethod(), type.FullName ?? "Unknown type");
                    continue;
                }
            }

            if (emptyCtor == null)
            {
                throw new ContainerException("Could not find an suitable constructor to create an instance of: " + type.FullName);
            }

            var ctorInstance = emptyCtor.Invoke(null);
            ctorInstance.ApplySetters(setters);
            return ctorInstance;
        }

        #endregion

        /// <summary>
        /// Disposes of all singleton instances in the container
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            foreach (RegistrationValue value in this.Registrations.Values)
            {
                if (value.RegistrationType != RegistrationType.Instance || value.Value == this || !value.IsDisposable)
                {
                    continue;
                }

                try
                {
                    value.Disposable.Dispose();
                }
                catch (Exception ex)
                {
                    ex.Log(MethodBase.GetCurrentMethod());
                }
            }
            this.Registrations.Clear();
        }
    }
}
