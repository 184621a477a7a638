/*
 * Stand-in for Lantenix.Common.Ioc.Strategies, written from its callers in src/: the singleton and
 * transient scopes of a register.
 */
namespace Lantenix.Common.Ioc.Strategies;

public static class ScopeStrategies
{
    /// <summary>One object for the container's life: an object scope whose one key never goes.</summary>
    public static IScopedRegister WithinSingletonScope(this IRegister register)
    {
        var key = new object();
        return register.WithinObjectScope(() => key);
    }

    public static IScopedRegister WithinTransientScope(this IRegister register) => register;
}
