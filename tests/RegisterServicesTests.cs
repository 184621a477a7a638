/*
 * Each kind of registration the library makes, joined as a caller does: a ServiceCollection,
 * RegisterServices, RegisterContainer, RegisterServiceProvider and the caller's ILog, then the
 * built container.
 */
using IllMakeCreatingAContainerRegisterEasier;
using Lantenix.Common.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Lantenix.Common.Ioc.AspNetCore.Tests;

/// <summary>
/// xUnit makes a new instance for each test, so each test starts with its own accessor and an empty
/// trace.
/// </summary>
public class RegisterServicesTests
{
    /// <summary>
    /// Shared with RegisterServices: a test switches requests by assigning its HttpContext.
    /// </summary>
    private readonly HttpContextAccessor _accessor = new();
    /// <summary>
    /// Collects every log line, both from the library's registrations and from resolving, for the
    /// trace assertions.
    /// </summary>
    private readonly StringWriter _trace = new();

    private IIocContainer Build(Action<IServiceCollection> addServices)
    {
        var services = new ServiceCollection();
        addServices(services);
        var log = new ConsoleLog(_trace);
        // Built the same way as in the example, so the tests exercise the chain as callers use it;
        // ILog resolves to the very log that receives the trace.
        return new RegisterFactory()
            .RegisterServices(services, _accessor, log).AndThen.RegisterContainer().AndThen.RegisterServiceProvider()
            .AndThen.AddMyOwnRegistrations(register => register.Register<ILog>().WithStrategy(_ => log))
            .BuildContainer();
    }

    [Fact]
    public void TypeRegistrationBuildsTheImplementationFromTheContainer()
    {
        var container = Build(services => services.AddTransient<IGreeter, Greeter>().AddSingleton<Clock>());

        // Greeter's Clock comes from the container, so it is the one singleton a direct Get also
        // returns.
        Assert.Same(container.Get<Clock>(), Assert.IsType<Greeter>(container.Get<IGreeter>()).Clock);
    }

    [Fact]
    public void LifetimesKeepSingletonTransientAndScopedObjects()
    {
        var container = Build(services => services.AddSingleton<Clock>().AddTransient<IGreeter, Greeter>().AddScoped<IRepo<Clock>, Repo<Clock>>());

        Assert.Same(container.Get<Clock>(), container.Get<Clock>());
        Assert.NotSame(container.Get<IGreeter>(), container.Get<IGreeter>());
        _accessor.HttpContext = new DefaultHttpContext();
        var inRequest = container.Get<IRepo<Clock>>();
        Assert.Same(inRequest, container.Get<IRepo<Clock>>());
        _accessor.HttpContext = new DefaultHttpContext();
        Assert.NotSame(inRequest, container.Get<IRepo<Clock>>());
        // With no HttpContext, scoped objects still share one scope, which lasts until
        // ScopeExtensions.VerifyIsDone; after that the next Get makes a new object.
        _accessor.HttpContext = null;
        var withoutRequest = container.Get<IRepo<Clock>>();
        Assert.Same(withoutRequest, container.Get<IRepo<Clock>>());
        ScopeExtensions.VerifyIsDone();
        Assert.NotSame(withoutRequest, container.Get<IRepo<Clock>>());
        // Any ServiceLifetime other than Singleton, Scoped or Transient is refused with
        // ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => BasicServiceRegistration.WithinScope((0, (ServiceLifetime)42, null!, _accessor)));
    }

    [Fact]
    public void SeveralConstructorsUseTheRichestAcceptableOneByServiceAndImplementationType()
    {
        var container = Build(services => services.AddTransient<IReport, Report>().AddSingleton<Clock>().AddTransient<IGreeter, Greeter>());

        // The four-parameter constructor is refused for its int; the three-parameter one is the
        // only one that sets Greeters, and it receives a collection with the one Greeter.
        Assert.IsType<Greeter>(Assert.Single(Assert.IsType<Report>(container.Get<IReport>()).Greeters!));
        // Asking for Report itself, not through IReport, also picks the constructor that sets
        // Greeters.
        Assert.NotNull(container.Get<Report>().Greeters);
    }

    [Fact]
    public void InstanceIsTheSameObjectTracedThroughTheContainersLog()
    {
        var clock = new Clock();
        var container = Build(services => services.AddSingleton(clock));

        Assert.Same(clock, container.Get<Clock>());
        Assert.Same(clock, container.Get<Clock>());
        // The instance is never built, only traced as handed out.
        Assert.Contains("IOC: Object created with already created Instance: Clock", _trace.ToString());
    }

    [Fact]
    public void FactoryResolvesOtherServicesThroughTheServiceProvider()
    {
        var container = Build(services => services.AddSingleton<Clock>().AddTransient<IGreeter, Greeter>()
            .AddTransient<IWelcome>(provider => new Welcome(provider.GetRequiredService<IGreeter>())));

        // The factory's provider resolves IGreeter through the container, so it yields a Greeter.
        Assert.IsType<Greeter>(Assert.IsType<Welcome>(container.Get<IWelcome>()).Greeter);
    }

    [Fact]
    public void CollectionGivesEveryRegistrationInOrderEachInItsOwnLifetime()
    {
        var instance = new Greeter(new Clock());
        var container = Build(services => services.AddSingleton<Clock>()
            .AddTransient<IGreeter, Greeter>()
            .AddSingleton<IGreeter, FriendlyGreeter>()
            .AddSingleton<IGreeter>(instance)
            .AddTransient<IGreeter>(_ => new FriendlyGreeter()));

        // Members by index: 0 transient Greeter, 1 singleton FriendlyGreeter, 2 the instance, 3
        // the factory's FriendlyGreeter.
        var first = container.Get<IEnumerable<IGreeter>>().ToArray();
        var second = container.Get<IEnumerable<IGreeter>>().ToArray();

        Assert.Equal(4, first.Length);
        Assert.NotSame(Assert.IsType<Greeter>(first[0]), second[0]);
        // A type registration takes FriendlyGreeter's richest constructor, so Clock is set; the
        // factory at index 3 calls the parameterless one, so there it stays null.
        Assert.NotNull(Assert.IsType<FriendlyGreeter>(first[1]).Clock);
        Assert.Same(first[1], second[1]);
        Assert.Same(instance, first[2]);
        Assert.Null(Assert.IsType<FriendlyGreeter>(first[3]).Clock);
        Assert.NotSame(first[3], second[3]);
        // Each request builds a new collection, even though some of its members are shared.
        Assert.NotSame(container.Get<IEnumerable<IGreeter>>(), container.Get<IEnumerable<IGreeter>>());
    }

    [Fact]
    public void OpenGenericIsServedClosedAndGetsNoCollection()
    {
        var container = Build(services => services.AddScoped(typeof(IRepo<>), typeof(Repo<>)));

        Assert.IsType<Repo<Clock>>(container.Get<IRepo<Clock>>());
        // An open generic registration adds no Collection line to the trace.
        Assert.DoesNotContain("Collection", _trace.ToString());
    }

    [Fact]
    public void RegisterContainerServesTheContainerItself()
    {
        var container = Build(_ => { });

        Assert.Same(container, container.Get<IIocContainer>());
    }

    [Fact]
    public void ServiceProviderAndScopeFactoryResolveThroughTheContainer()
    {
        var container = Build(services => services.AddSingleton<Clock>());

        Assert.Same(container.Get<Clock>(), container.Get<IServiceProvider>().GetService(typeof(Clock)));
        var factory = container.Get<IServiceScopeFactory>();
        var scope = factory.CreateScope();
        scope.Dispose();
        // Disposing a scope does not end it: the factory hands back the same scope object.
        Assert.Same(scope, factory.CreateScope());
        Assert.Same(container.Get<Clock>(), scope.ServiceProvider.GetService(typeof(Clock)));
    }

    [Fact]
    public void TraceLogHasALinePerRegistrationAndPerObjectMade()
    {
        var container = Build(services => services.AddSingleton<Clock>().AddTransient<IGreeter, Greeter>()
            .AddTransient<IWelcome>(provider => new Welcome(provider.GetRequiredService<IGreeter>())));
        container.Get<IWelcome>();

        var trace = _trace.ToString();
        // Lines without a source name read "Trace: " followed by lifetime, registration kind, the
        // padded service name, then a tab and the implementation.
        Assert.Contains("Trace:  Transient - Type                : IGreeter" + new string(' ', 42) + "\t-> Greeter\n", trace);
        Assert.Contains("Trace:  Transient - Collection          : IGreeter" + new string(' ', 42) + "\t \n            ->  Transient -            Type> Greeter\n", trace);
        // A factory registration is traced by its delegate type.
        Assert.Contains("Trace:  Transient - Strategy            : IWelcome" + new string(' ', 42) + "\t-> Func<IServiceProvider, IWelcome>\n", trace);
        // This line's source is named StrategyRegistration because ConsoleLog.For uses the source
        // object's type name; the message ends with the record's own ToString.
        Assert.Contains("Trace StrategyRegistration: IOC: Objected created with strategy: Welcome Welcome { Greeter = ", trace);
    }
}
