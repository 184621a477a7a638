/*
 * Contract for picking one constructor of a given type.
 */
using System;
using System.Reflection;

namespace Lantenix.Common.Ioc.AspNetCore
{
    public interface IConstructorSelector
    {
        ConstructorInfo Select(Type type);
    }
}
