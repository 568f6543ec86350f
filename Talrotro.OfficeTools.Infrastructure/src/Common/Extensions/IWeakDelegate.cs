/*
 * Contract for a delegate wrapper that can be compared with a Delegate and is invoked with one
 * argument.
 */
using System;

namespace Talrotro.OfficeTools.Infrastructure.Common.Extensions
{
    public interface IWeakDelegate : IEquatable<Delegate>
    {
        bool Invoke(Object parameter);
        bool CanInvoke();
    }
}
