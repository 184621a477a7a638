/*
 * Registers a service whose implementation type is built through a constructor chosen by an
 * IConstructorSelector. Register gathers the descriptor, lifetime, target register, HTTP context
 * accessor, selector and log into one tuple. BasicServiceRegistration.WithinScope reduces the
 * first parts to a scoped register. RegisterConstructor then adds entries under both the service
 * type and the implementation type, whose strategies build the object and log it.
 */
using System;
using System.Linq;
using System.Reflection;
using Conditions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class ConstructorSelectorRegistration: IServiceRegistration
{
  private readonly IConstructorSelector _constructorSelector;
  private readonly IHttpContextAccessor _httpContextAccessor;
  private readonly ServiceDescriptor    _serviceDescriptor;
  private readonly ILog _log;

  public ConstructorSelectorRegistration(ServiceDescriptor      serviceDescriptor, IHttpContextAccessor httpContextAccessor,
                                         IConstructorSelector   constructorSelector,
                                         ILog                   log)
  {
    // Both types must be set because ToString and RegisterConstructor use them without further
    // checks, so a descriptor that carries only an instance or a factory is refused here, at
    // construction.
    serviceDescriptor.ImplementationType.Requires().IsNotNull();
    serviceDescriptor.ServiceType.Requires().IsNotNull();
    _serviceDescriptor     = serviceDescriptor;
    _httpContextAccessor   = httpContextAccessor;
    _constructorSelector   = constructorSelector;
    _log = log.For(this);
  }

  public override string ToString()
  {
    // The selector runs each time this is formatted, so the listed parameter types are those of
    // the constructor it would choose now; for example, a constructor taking ILog and IClock shows
    // as Foo.ctor(ILog, IClock).
    return $"{_serviceDescriptor.Lifetime,10} - {"MultiConstructor",-20}: {_serviceDescriptor.ServiceType.GetFriendlyName(),-50}\t-> {_serviceDescriptor.ImplementationType?.GetFriendlyName()}.ctor({SelectConstructor(_serviceDescriptor, _constructorSelector).GetParameters().Select(pi => pi.ParameterType.GetFriendlyName()).Join(", ")})";
  }

  public bool IsSupported => true;

  public void Register(IRegister register)
  {
    _serviceDescriptor.Pipe(x => x.Combine(_serviceDescriptor.Lifetime))
                      .Pipe(x => x.Combine(register))
                      .Pipe(x => x.Combine(_httpContextAccessor))
                      .Pipe(BasicServiceRegistration.WithinScope)
                      .Pipe(x => x.Combine(_constructorSelector))
                      .Pipe(x => x.Combine(_log))
                      .EndPipe(RegisterConstructor);
  }

  /// <summary>
  /// Each parameter is resolved from the container by its declared type, in declaration order, and
  /// the array is passed to the constructor; a constructor (ILog a, IClock b) receives the result
  /// of resolving ILog, then the result of resolving IClock.
  /// </summary>
  public static object InvokeConstructor(IIocContainer container, ConstructorInfo constructor) 
    => constructor.Invoke(constructor.GetParameters()
                                     .Select(info => info.ParameterType)
                                     .Select(new GetFromIocWithType(container).Get)
                                     .ToArray());

  private static void RegisterConstructor
  (
  (
    ServiceDescriptor       serviceDescriptor,
    IScopedRegister         scopedRegister,
    IConstructorSelector    constructorSelector,
    ILog                    log)
  tuple)
  {
    // The selector runs inside the strategy with the type handed over at resolve time, not once at
    // registration, so each strategy call selects and invokes a constructor afresh.
    tuple.scopedRegister.Register()
                     .Redirect(tuple.serviceDescriptor.ServiceType)
                     .WithStrategy
                       (tuple.serviceDescriptor.ImplementationType
                          , (container, type)
                              => RegistrationLog.LogCall<object>("Selected Constructor registered for servicetype used",
                                                                 InvokeConstructor(container, tuple.constructorSelector.Select(type)),
                                                                 tuple.log));
    // A second entry keyed by the implementation type lets consumers ask for the concrete class
    // too, built the same way.
    tuple.scopedRegister.Register()
                     .Redirect(tuple.serviceDescriptor.ImplementationType)
                     .WithStrategy
                       (tuple.serviceDescriptor.ImplementationType
                          , (container, type)
                              => RegistrationLog.LogCall<object>("Selected Constructor registered for implementation used",
                                                                 InvokeConstructor(container, tuple.constructorSelector.Select(type)),
                                                                 tuple.log));
  }

  private static Tuple<ServiceDescriptor, IScopedRegister, ConstructorInfo> SelectConstructor(
    Tuple<ServiceDescriptor, IScopedRegister, IConstructorSelector> arg)
    => Tuple.Create(arg.Item1, arg.Item2, SelectConstructor(arg.Item1, arg.Item3));

  private static ConstructorInfo SelectConstructor(ServiceDescriptor serviceDescriptor, IConstructorSelector constructorSelector)
    => constructorSelector.Select(serviceDescriptor.ImplementationType);
}
