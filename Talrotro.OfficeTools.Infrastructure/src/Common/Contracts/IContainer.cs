/*
 * Dependency container contract that Bootstrapper creates from configuration and fills.
 * Registration comes in five families. Register takes a registered type and an implementation
 * type, and RegisterInstance takes an object. RegisterInstanceType takes a type in place of the
 * object, and RegisterDelegate and RegisterInstanceDelegate take factory functions. Each family
 * has generic and Type-based forms with an optional name, and the fullest Register and
 * RegisterInstanceType overloads also take property setters. Unregister removes an entry, with a
 * flag for disposing it. TryResolve comes both as a bool with an out value and as a direct return,
 * and Bootstrapper treats a null direct return as not registered.
 */
using Talrotro.OfficeTools.Infrastructure.Common.Configuration;
using System;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.Infrastructure.Common.Contracts
{
    public interface IContainer : IDisposable
    {
        void Register<T>(Type type);
        void Register<T>(string name, Type type);
        void Register(Type registerType, Type type);
        void Register(Type registerType, string name, Type type);
        void Register(Type registerType, string name, Type type, IEnumerable<PropertySetter> setters);

        void RegisterInstance<T>(T instance);
        void RegisterInstance<T>(string name, T instance);
        void RegisterInstance(Type registerType, Object instance);
        void RegisterInstance(Type registerType, string name, Object instance);
        void RegisterInstanceType<T>(Type instanceType);
        void RegisterInstanceType<T>(string name, Type instanceType);
        void RegisterInstanceType(Type registerType, Type instanceType);
        void RegisterInstanceType(Type registerType, string name, Type instanceType);
        void RegisterInstanceType(Type registerType, string name, Type instanceType, IEnumerable<PropertySetter> setters);

        void RegisterDelegate<T>(Func<T> getInstance);
        void RegisterDelegate<T>(string name, Func<T> getInstance);
        void RegisterDelegate(Type registerType, Func<Object> getInstance);
        void RegisterDelegate(Type registerType, string name, Func<Object> getInstance);
        void RegisterInstanceDelegate<T>(Func<T> getInstance);
        void RegisterInstanceDelegate<T>(string name, Func<T> getInstance);
        void RegisterInstanceDelegate(Type registerType, Func<Object> getInstance);
        void RegisterInstanceDelegate(Type registerType, string name, Func<Object> getInstance);

        void Unregister<T>(bool dispose);
        void Unregister<T>(string name, bool dispose);
        void Unregister(Type registerType, bool dispose);
        void Unregister(Type registerType, string name, bool dispose);

        T Resolve<T>();
        T Resolve<T>(string name);
        T Resolve<T>(Type type);
        T Resolve<T>(Type type, string name);
        Object ResolveType(Type type, string name);

        bool TryResolve<T>(out T value);
        bool TryResolve<T>(string name, out T value);
        bool TryResolve<T>(Type type, out T value);
        bool TryResolve<T>(Type type, string name, out T value);
        T TryResolve<T>();
        T TryResolve<T>(string name);
        T TryResolve<T>(Type type);
        T TryResolve<T>(Type type, string name);
        
        T CreateInstance<T>(Type type);
    }
}
