/*
 * Maps a framework service lifetime onto the matching scope of a container register, carrying an
 * extra value T through unchanged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Ioc.Strategies;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public static class BasicServiceRegistration
{
    /// <summary>
    /// Scoped maps to the per-request scope tied to the HTTP context accessor; any other lifetime
    /// value throws ArgumentOutOfRangeException.
    /// </summary>
    public static (T, IScopedRegister) WithinScope<T>((T, ServiceLifetime, IRegister, IHttpContextAccessor) tuple) =>
        tuple.Item2 switch {
            ServiceLifetime.Singleton => (tuple.Item1, tuple.Item3.WithinSingletonScope()),
            ServiceLifetime.Scoped => (tuple.Item1, tuple.Item3.WithinRequestScope(tuple.Item4)),
            ServiceLifetime.Transient => (tuple.Item1, tuple.Item3.WithinTransientScope()),
            _ => throw new ArgumentOutOfRangeException("lifetime")
        };
}
