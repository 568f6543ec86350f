/*
 * Exception type for container errors that carries only a message.
 */
using System;

namespace Talrotro.OfficeTools.Infrastructure.Common.Contracts
{
    public class ContainerException : Exception
    {
        public ContainerException(String message)
            :base(message)
        {

        }
    }
}
