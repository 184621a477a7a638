/*
 * Registers every implementation of one service type as a collection in the container while
 * keeping each implementation's own lifetime. For each descriptor it opens a register in that
 * descriptor's lifetime scope and attaches a creator function chosen by how the descriptor
 * supplies its implementation. It then gathers those scoped strategies into one transient
 * collection registration for the service type. ToString renders a multi-line summary of the
 * collection and its members for the trace log, tolerating constructor-selection failures.
 */
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lantenix.Common.ExtensionMethods;
using static Lantenix.Common.Ioc.AspNetCore.BasicServiceRegistration;
using Lantenix.Common.Ioc.Strategies;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class CollectionRegistration : IServiceRegistration
{
    /// <summary>
    /// Field width for the member kind label in debug lines; a positive width right-aligns, so
    /// "Type" gets 11 leading spaces to fill 15 characters.
    /// </summary>
    private const int _memberLabelWidth = 15;

    private readonly Type _serviceType;
    private readonly IReadOnlyCollection<ServiceDescriptor> _serviceDescriptors;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IConstructorSelector _constructorSelector;
    private readonly ILog _log;

    public CollectionRegistration(Type serviceType, IReadOnlyCollection<ServiceDescriptor> serviceDescriptors, IHttpContextAccessor httpContextAccessor, IConstructorSelector constructorSelector, ILog log)
    {
        _serviceType = serviceType;
        _serviceDescriptors = serviceDescriptors;
        _httpContextAccessor = httpContextAccessor;
        _constructorSelector = constructorSelector;
        _log = log.For(this);
    }

    /// <summary>
    /// Open generic definitions such as List&lt;&gt; report false and are filtered out in
    /// RegisterServices before Register is called.
    /// </summary>
    public bool IsSupported => _serviceType.IsGenericTypeDefinition == false;

    public void Register(IRegister register)
    {
        // Each descriptor is threaded through a growing tuple: (descriptor, lifetime), then
        // register and accessor are added, which WithinScope reduces to (descriptor, scoped
        // register). Adding the creator gives three items, and the scoped register wraps the
        // creator as a strategy for the service type. The per-element functions are registered
        // together through a transient scope, so only the collection registration is transient
        // while each element keeps its own lifetime.
        _serviceDescriptors
            .Select(descriptor => descriptor.Pipe(x => x.Combine(x.Lifetime))
                .Pipe(x => x.Combine(register))
                .Pipe(x => x.Combine(_httpContextAccessor))
                .Pipe(WithinScope)
                .Pipe(x => x.Combine(GetInstanceCreator(x.Item1)))
                .Pipe(x => x.Item2.Register().Redirect(_serviceType).NothingButReturnAsStrategy(x.Item3)))
            .Pipe(x => x.ToArray())
            .Pipe(x => x.Combine(register.WithinTransientScope()))
            .Pipe(x => x.Combine(_serviceType))
            .EndPipe(RegisterCollection);
    }

    private void RegisterCollection((Func<IIocContainer, object?>[], IScopedRegister, Type) arg)
    {
        var (instanceCreators, scope, serviceType) = arg;
        scope.Register().Redirect(serviceType).ToACollection(instanceCreators);
    }
    

    public override string ToString()
    {
        // First needs at least one descriptor, and groups built by RegisterServices always have
        // one. Each member follows on its own line after an arrow.
        return $"{_serviceDescriptors.First().Lifetime,10} - {"Collection",-20}: {_serviceDescriptors.First().ServiceType.GetFriendlyName(),-50}\t {_serviceDescriptors.Select(x => "\n            -> " + GetInstanceCreatorDebugInfo(x)).ToArray().Join("")}";
    }

    private string GetInstanceCreatorDebugInfo(ServiceDescriptor serviceDescriptor)
    {
        // Checks follow the same order as GetInstanceCreator: factory, then type, then instance.
        if (serviceDescriptor.ImplementationFactory != null)
        {
            return $"{serviceDescriptor.Lifetime,10} - {"Strategy",_memberLabelWidth}> {serviceDescriptor.ImplementationFactory}";
        }


        if (serviceDescriptor.ImplementationType != null)
        {
            if (serviceDescriptor.ImplementationType.GetConstructors().Length > 1)
            {
                // If the selector throws InvalidOperationException, the line shows unknown
                // parameters instead, so building the log text does not fail on a type whose
                // constructor cannot be chosen.
                try
                {
                    var selectedConstructor = _constructorSelector.Select(serviceDescriptor.ImplementationType);

                    return $"{serviceDescriptor.Lifetime,10} - {"MultiConstructor",_memberLabelWidth}> {serviceDescriptor.ImplementationType.GetFriendlyName()}.ctor({selectedConstructor.GetParameters().Select(pi => pi.ParameterType.GetFriendlyName()).Join(", ")})";
                }
                catch (InvalidOperationException)
                {
                    return $"{serviceDescriptor.Lifetime,10} - {"MultiConstructor",_memberLabelWidth}> {serviceDescriptor.ImplementationType.GetFriendlyName()}.ctor(«unknown parameters»)";
                }
            }

            return $"{serviceDescriptor.Lifetime,10} - {"Type",_memberLabelWidth}> {serviceDescriptor.ImplementationType.GetFriendlyName()}";
        }

        if (serviceDescriptor.ImplementationInstance != null)
        {
            return $"{serviceDescriptor.Lifetime,10} - {"Instance",_memberLabelWidth}> {serviceDescriptor.ImplementationInstance.GetType().GetFriendlyName()}";
        }

        return "«unknown»";
    }

    /// <summary>
    /// Called once per descriptor while Register runs. The returned function runs each time the
    /// container creates that element, and every path passes its result through
    /// RegistrationLog.LogCall with a message naming how it was made.
    /// </summary>
    private Func<IIocContainer, object?> GetInstanceCreator(ServiceDescriptor serviceDescriptor)
    {
        if (serviceDescriptor.ImplementationFactory != null)
        {
            return serviceDescriptor.InstanceCreator(_log);
        }


        if (serviceDescriptor.ImplementationType != null)
        {
            if (serviceDescriptor.ImplementationType.GetConstructors().Length > 1)
            {
                // The constructor is chosen once, at registration, and only invoked at creation.
                // Unlike the debug text, a selector exception here is not caught and propagates
                // out of Register.
                var constructor = _constructorSelector.Select(serviceDescriptor.ImplementationType);
                return container => RegistrationLog.LogCall("Part of collection created using selected constructor", ConstructorSelectorRegistration.InvokeConstructor(container, constructor), _log);
            }

            // With at most one public constructor, the implementation type is resolved through the
            // container by type.
            return container => RegistrationLog.LogCall("Part of collection created using ioc.Get(..)", new GetFromIocWithType(container).Get(serviceDescriptor.ImplementationType), _log);
        }

        if (serviceDescriptor.ImplementationInstance != null)
        {
            // Every creation returns the same pre-built instance.
            return container => RegistrationLog.LogCall("Part of collection created using already created instance", serviceDescriptor.ImplementationInstance, _log);
        }

        throw new NotSupportedException("Onbekende implementatie manier");
    }
}
