/*
 * The constructor selectors and parameter filters, called as public classes: the default
 * selector's filters one by one, the other selectors, and the error path when no constructor fits.
 */
using System.Reflection;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore.Tests;

public class ConstructorSelectionTests
{
    public class Nested { }

    private static ParameterInfo[] Parameters(Type extra) => typeof(TwoWays<>).MakeGenericType(extra).GetConstructors()
        .Single(constructor => constructor.GetParameters().Length == 2).GetParameters()[1..];

    /// <summary>
    /// Every extra type but Unregistered is among the registered types, so each refusal comes from
    /// one filter alone, and an accepted one needs every filter to take each parameter.
    /// </summary>
    [Theory]
    [InlineData(typeof(int), 1)]
    [InlineData(typeof(Action), 1)]
    [InlineData(typeof(Hidden), 1)]
    [InlineData(typeof(Nested), 1)]
    [InlineData(typeof(Unregistered), 1)]
    [InlineData(typeof(IEnumerable<Unregistered>), 2)]
    [InlineData(typeof(IRepo<Clock>), 2)]
    [InlineData(typeof(IGreeter), 2)]
    public void BootstrapTakesTheRichestConstructorWhoseParametersPassEveryFilter(Type extra, int parameterCount)
    {
        var registered = new[] { typeof(Clock), typeof(int), typeof(Action), typeof(Hidden), typeof(Nested), typeof(IRepo<>), typeof(IGreeter) };
        var selector = new SelectConstructorBootstrap(registered, new NullObjectLog());

        Assert.Equal(parameterCount, selector.Select(typeof(TwoWays<>).MakeGenericType(extra)).GetParameters().Length);
    }

    [Fact]
    public void NoAcceptableConstructorIsLoggedAndThrown()
    {
        var trace = new StringWriter();
        var log = new ConsoleLog(trace);
        var selector = new SelectConstructorWithTheMostParametersWithParameterFilters(new OnlyParametersWithTheseTypes([], log), log);

        Assert.Throws<ApplicationException>(() => selector.Select(typeof(TwoWays<int>)));
        Assert.Contains("Error SelectConstructorWithTheMostParametersWithParameterFilters: Tried to find a constructor for TwoWays<Int32>, but failed", trace.ToString());
    }

    [Theory]
    [InlineData(typeof(string), 2, 2)]
    [InlineData(typeof(int), 2, 1)]
    [InlineData(typeof(Action), 2, 1)]
    public void OtherSelectorsCountParametersWithOrWithoutValueTypesAndDelegates(Type extra, int most, int withoutValueTypesOrDelegates)
    {
        var type = typeof(TwoWays<>).MakeGenericType(extra);

        Assert.Equal(most, new SelectConstructorWithTheMostParameters().Select(type).GetParameters().Length);
        Assert.Equal(withoutValueTypesOrDelegates, new SelectConstructorWithTheMostParametersWithoutValueTypesOrDelegates().Select(type).GetParameters().Length);
    }

    [Fact]
    public void ParametersOfTypeIsExactWhileAssignableFromTypeTakesSubtypes()
    {
        var log = new NullObjectLog();

        Assert.True(new NoParametersOfType<object>(log).AreAcceptable(Parameters(typeof(string))));
        Assert.False(new NoParametersAssignableFromType<object>(log).AreAcceptable(Parameters(typeof(string))));
        Assert.False(new NoParametersOfType<object>(log).AreAcceptable(Parameters(typeof(object))));
    }
}
