/*
 * The small types the tests register and build. Constructor parameters must be public top-level
 * types, or the constructor selector refuses them.
 */
namespace Lantenix.Common.Ioc.AspNetCore.Tests;

public class Clock { }
public class Unregistered { }
internal class Hidden { }

public interface IGreeter { }
public class Greeter : IGreeter
{
    public Greeter(Clock clock) => Clock = clock;
    public Clock Clock { get; }
}
public class FriendlyGreeter : IGreeter
{
    public FriendlyGreeter() { }
    public FriendlyGreeter(Clock clock) => Clock = clock;
    public Clock? Clock { get; }
}

public interface IReport { }
public class Report : IReport
{
    public Report() { }
    public Report(Clock clock, IEnumerable<IGreeter> greeters, IServiceProvider provider) => Greeters = greeters;
    public Report(Clock clock, IEnumerable<IGreeter> greeters, IServiceProvider provider, int pages) { }
    public IEnumerable<IGreeter>? Greeters { get; }
}

public interface IWelcome { }
public record Welcome(IGreeter Greeter) : IWelcome;

public interface IRepo<T> { }
public class Repo<T> : IRepo<T> { }

/// <summary>A constructor with a Clock, and a richer one that adds a parameter of type T.</summary>
public class TwoWays<T>
{
    public TwoWays(Clock clock) { }
    public TwoWays(Clock clock, T extra) { }
}
