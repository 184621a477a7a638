/*
 * Stand-in for the Conditions library, written from its callers in src/: the requirement that a
 * value is not null, named after the expression it was asked of.
 */
using System.Runtime.CompilerServices;

namespace Conditions;

public static class ValidatorExtensions
{
    public static Validator<T> Requires<T>(this T value, [CallerArgumentExpression(nameof(value))] string name = "value")
        => new(value, name);
}

public class Validator<T>
{
    private readonly T _value;
    private readonly string _name;

    public Validator(T value, string name)
    {
        _value = value;
        _name = name;
    }

    public void IsNotNull()
    {
        if (_value is null)
            throw new ArgumentNullException(_name);
    }
}
