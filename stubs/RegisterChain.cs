/*
 * Stand-in for IllMakeCreatingAContainerRegisterEasier, written from its callers in src/: a chain
 * that hands one register to each of the caller's registrations in turn, then builds the
 * container from all of them.
 */
using Lantenix.Common.Ioc;

namespace IllMakeCreatingAContainerRegisterEasier;

public interface IActions<TRegister> where TRegister : IScopedRegister
{
    IAndThen<TRegister> AddMyOwnRegistrations(Action<TRegister> registrations);

    /// <summary>Closes the chain; this stand-in has no defaults of its own to load.</summary>
    IAndThen<TRegister> LoadTheseDefaults();
}

public interface IAndThen<TRegister> where TRegister : IScopedRegister
{
    IActions<TRegister> AndThen { get; }
    IIocContainer BuildContainer();
}

public class RegisterFactory : IActions<IRegister>, IAndThen<IRegister>
{
    private readonly IocRegister _register = new();

    public IAndThen<IRegister> AddMyOwnRegistrations(Action<IRegister> registrations)
    {
        registrations(_register);
        return this;
    }

    public IAndThen<IRegister> LoadTheseDefaults() => this;

    public IActions<IRegister> AndThen => this;

    public IIocContainer BuildContainer() => _register.Build();
}
