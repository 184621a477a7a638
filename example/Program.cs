/*
 * The library's short example: registers one service of each kind that RegisterServices handles,
 * builds the container as a caller does and prints what each one resolves to. The library's trace
 * lines go to the console as well.
 */
using IllMakeCreatingAContainerRegisterEasier;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Ioc;
using Lantenix.Common.Ioc.AspNetCore;
using Lantenix.Common.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

// Ten registrations cover each kind of service the chain handles: type, scoped, transient,
// registered as itself, instance, factory, three of one service type for a collection, and an open
// generic.
var services = new ServiceCollection();
services.AddSingleton<IClock, Clock>();
services.AddScoped<ICart, Cart>();
services.AddTransient<IGreeter, Greeter>();
services.AddSingleton<Counter>();
services.AddTransient<IReport, Report>();
services.AddSingleton(new Settings("from an instance"));
services.AddTransient<IWelcome>(provider => new Welcome(provider.GetRequiredService<IGreeter>()));
services.AddTransient<IPlugin, TypePlugin>();
// IPlugin is registered three times, by type, by factory and by instance, so that asking for
// IEnumerable<IPlugin> further down has three members to list.
services.AddTransient<IPlugin>(_ => new FactoryPlugin());
services.AddSingleton<IPlugin>(new InstancePlugin());
services.AddScoped(typeof(IRepository<>), typeof(Repository<>));

// The scope of scoped services follows this accessor's HttpContext: setting a new context below
// starts a new request.
var accessor = new HttpContextAccessor();
// With no writer given, ConsoleLog writes to Console.Out, so the library's trace lines and the
// demo's own output end up interleaved on the console.
var log = new ConsoleLog();
// RegisterContainer is what lets IIocContainer resolve to the container itself, and
// RegisterServiceProvider what serves IServiceProvider and IServiceScopeFactory; the ILog strategy
// hands back the same log given to RegisterServices.
var container = new RegisterFactory()
    .RegisterServices(services, accessor, log).AndThen.RegisterContainer().AndThen.RegisterServiceProvider()
    .AndThen.AddMyOwnRegistrations(register => register.Register<ILog>().WithStrategy(_ => log))
    .BuildContainer();

// The int constructor is passed over, as the tests show for value type parameters, and the
// two-parameter one is the richest left.
Console.WriteLine($"Several constructors, the one used: {container.Get<IReport>()}");
Console.WriteLine($"Singleton, same object: {ReferenceEquals(container.Get<IClock>(), container.Get<IClock>())}");
Console.WriteLine($"Transient, same object: {ReferenceEquals(container.Get<IGreeter>(), container.Get<IGreeter>())}");
// From here on, both ICart requests see the same HttpContext object, so they share one Cart.
accessor.HttpContext = new DefaultHttpContext();
var cart = container.Get<ICart>();
Console.WriteLine($"Scoped, same object within one request: {ReferenceEquals(cart, container.Get<ICart>())}");
// A fresh HttpContext counts as the next request, so the Cart from before is not handed out again.
accessor.HttpContext = new DefaultHttpContext();
Console.WriteLine($"Scoped, same object in the next request: {ReferenceEquals(cart, container.Get<ICart>())}");
// Counter's constructor needs IClock, which is filled from the singleton registration.
Console.WriteLine($"Registered as itself: {container.Get<Counter>().GetType().Name}");
Console.WriteLine($"Instance: {container.Get<Settings>().Name}");
Console.WriteLine($"Factory: {container.Get<IWelcome>().Text}");
// Prints TypePlugin, FactoryPlugin, InstancePlugin, in registration order.
Console.WriteLine($"Collection: {container.Get<IEnumerable<IPlugin>>().Select(plugin => plugin.GetType().Name).Join(", ")}");
// GetFriendlyName cuts "Repository`1" at the backtick and appends the arguments, giving
// Repository<Order>.
Console.WriteLine($"Open generic: {container.Get<IRepository<Order>>().GetType().GetFriendlyName()}");
Console.WriteLine($"IIocContainer is the container: {ReferenceEquals(container, container.Get<IIocContainer>())}");
// Clock does not override ToString, so this prints its type name.
Console.WriteLine($"Through IServiceProvider: {container.Get<IServiceProvider>().GetService(typeof(IClock))}");
// The scope is never disposed here; its provider serves the same singleton as the container.
Console.WriteLine($"Through a scope: {container.Get<IServiceScopeFactory>().CreateScope().ServiceProvider.GetService(typeof(IClock))}");

public interface IClock { }
public class Clock : IClock { }
public interface ICart { }
public class Cart : ICart { }
public interface IGreeter { string Greet(); }
public class Greeter : IGreeter { public string Greet() => "hello"; }
public class Counter { public Counter(IClock clock) { } }
public interface IReport { }
public class Report : IReport
{
    private readonly string _constructor;
    public Report() => _constructor = "Report()";
    public Report(IClock clock, IGreeter greeter) => _constructor = "Report(IClock, IGreeter)";
    public Report(IClock clock, IGreeter greeter, int pages) => _constructor = "Report(IClock, IGreeter, int)";
    public override string ToString() => _constructor;
}
public record Settings(string Name);
public interface IWelcome { string Text { get; } }
public record Welcome(IGreeter Greeter) : IWelcome { public string Text => Greeter.Greet() + " through the factory"; }
public interface IPlugin { }
public class TypePlugin : IPlugin { }
public class FactoryPlugin : IPlugin { }
public class InstancePlugin : IPlugin { }
public interface IRepository<T> { }
public class Repository<T> : IRepository<T> { }
public record Order;
