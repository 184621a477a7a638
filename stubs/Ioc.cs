/*
 * Stand-in for the container of Lantenix.Common.Ioc, written from its callers in src/. A register
 * keeps one creator per service type, handed the container and the closed type asked for, and its
 * scope wraps each creator to keep the object's lifetime. The container serves a type registered
 * as it is, then one registered by its open generic definition, then builds a concrete class that
 * nothing registered through its one public constructor.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using Lantenix.Common.ExtensionMethods;

namespace Lantenix.Common.Ioc;

public interface IIocContainer
{
    T Get<T>();
}

public interface IScopedRegister
{
    IRegistration Register();
    IRegistration<T> Register<T>();
}

/// <summary>What is registered on the register itself is made anew at each resolve.</summary>
public interface IRegister : IScopedRegister
{
    IScopedRegister WithinObjectScope(Func<object> key);
}

public interface IRegistration
{
    IPartialToken Redirect(Type serviceType);
}

public interface IRegistration<T>
{
    void WithStrategy(Func<IIocContainer, T> strategy);
    void RedirectTo<TImplementation>() where TImplementation : T;
}

public interface IPartialToken
{
    void AsRoot();
    void To(Type implementationType);
    void WithStrategy(Func<IIocContainer, object?> strategy);
    void WithStrategy(Type implementationType, Func<IIocContainer, Type, object> strategy);
    Func<IIocContainer, object?> NothingButReturnAsStrategy(Func<IIocContainer, object?> strategy);
    void ToACollection(Func<IIocContainer, object?>[] strategies);
}

/// <summary>Calls Get&lt;T&gt; for a type known only at run time.</summary>
public class GetFromIocWithType
{
    private static readonly MethodInfo _get = typeof(IIocContainer).GetMethod(nameof(IIocContainer.Get))!;
    private readonly IIocContainer _container;

    public GetFromIocWithType(IIocContainer container)
    {
        _container = container;
    }

    public object Get(Type type)
        => _get.MakeGenericMethod(type).Invoke(_container, BindingFlags.DoNotWrapExceptions, null, null, null)!;
}

internal delegate object? Creator(IIocContainer container, Type type);

internal class IocContainer : IIocContainer
{
    private readonly IReadOnlyDictionary<Type, Creator> _creators;

    public IocContainer(IReadOnlyDictionary<Type, Creator> creators)
    {
        _creators = creators;
    }

    public T Get<T>()
    {
        var type = typeof(T);
        if (_creators.TryGetValue(type, out var creator)
            || type.IsGenericType && _creators.TryGetValue(type.GetGenericTypeDefinition(), out creator))
            return (T)creator(this, type)!;
        return (T)Construct(this, type);
    }

    public static object Construct(IIocContainer container, Type type)
    {
        var constructors = type.IsAbstract ? [] : type.GetConstructors();
        if (constructors.Length != 1)
            throw new InvalidOperationException($"{type.GetFriendlyName()} is not registered and has no single public constructor to build it with");
        return constructors[0].Invoke(constructors[0].GetParameters().Select(info => new GetFromIocWithType(container).Get(info.ParameterType)).ToArray());
    }
}

internal class IocRegister : IRegister, IRegistration
{
    private readonly Dictionary<Type, Creator> _creators;
    private readonly Func<Creator, Creator> _scope;

    public IocRegister() : this(new Dictionary<Type, Creator>(), creator => creator) { }

    private IocRegister(Dictionary<Type, Creator> creators, Func<Creator, Creator> scope)
    {
        _creators = creators;
        _scope = scope;
    }

    public IIocContainer Build() => new IocContainer(new Dictionary<Type, Creator>(_creators));

    public IRegistration Register() => this;

    public IRegistration<T> Register<T>() => new Registration<T>(Redirect(typeof(T)));

    public IPartialToken Redirect(Type serviceType) => new PartialToken(serviceType, this);

    /// <summary>One object per key object and per closed type; a key that is gone takes its objects along.</summary>
    public IScopedRegister WithinObjectScope(Func<object> key) => new IocRegister(_creators, creator =>
    {
        var objects = new ConditionalWeakTable<object, ConcurrentDictionary<Type, object?>>();
        return (container, type) => objects.GetOrCreateValue(key()).GetOrAdd(type, closedType => creator(container, closedType));
    });

    private void Add(Type serviceType, Creator creator) => _creators[serviceType] = _scope(creator);

    /// <summary>An open generic implementation is closed with the type arguments of the type asked for.</summary>
    private static Type Close(Type implementationType, Type asked)
        => implementationType.IsGenericTypeDefinition ? implementationType.MakeGenericType(asked.GetGenericArguments()) : implementationType;

    private class Registration<T> : IRegistration<T>
    {
        private readonly IPartialToken _token;

        public Registration(IPartialToken token)
        {
            _token = token;
        }

        public void WithStrategy(Func<IIocContainer, T> strategy) => _token.WithStrategy(container => strategy(container));

        public void RedirectTo<TImplementation>() where TImplementation : T => _token.To(typeof(TImplementation));
    }

    private class PartialToken : IPartialToken
    {
        private readonly Type _serviceType;
        private readonly IocRegister _register;

        public PartialToken(Type serviceType, IocRegister register)
        {
            _serviceType = serviceType;
            _register = register;
        }

        public void AsRoot() => _register.Add(_serviceType, IocContainer.Construct);

        public void To(Type implementationType)
            => _register.Add(_serviceType, (container, type) => new GetFromIocWithType(container).Get(Close(implementationType, type)));

        public void WithStrategy(Func<IIocContainer, object?> strategy) => _register.Add(_serviceType, (container, _) => strategy(container));

        public void WithStrategy(Type implementationType, Func<IIocContainer, Type, object> strategy)
            => _register.Add(_serviceType, (container, type) => strategy(container, Close(implementationType, type)));

        /// <summary>Registers nothing: hands back the strategy kept in this register's scope.</summary>
        public Func<IIocContainer, object?> NothingButReturnAsStrategy(Func<IIocContainer, object?> strategy)
        {
            var scoped = _register._scope((container, _) => strategy(container));
            return container => scoped(container, _serviceType);
        }

        /// <summary>IEnumerable&lt;T&gt; for the redirected T: every strategy in order, into a new T[].</summary>
        public void ToACollection(Func<IIocContainer, object?>[] strategies)
            => _register.Add(typeof(IEnumerable<>).MakeGenericType(_serviceType), (container, _) =>
            {
                var collection = Array.CreateInstance(_serviceType, strategies.Length);
                for (var index = 0; index < strategies.Length; index++)
                    collection.SetValue(strategies[index](container), index);
                return collection;
            });
    }
}
