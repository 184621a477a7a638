/*
 * Stand-in for Lantenix.Common.ExtensionMethods, written from its callers in src/: piping a value
 * through functions, combining values into flat tuples, joining strings and C# style type names.
 */
namespace Lantenix.Common.ExtensionMethods;

public static class PipeExtensions
{
    public static TResult Pipe<T, TResult>(this T value, Func<T, TResult> function) => function(value);

    public static void EndPipe<T>(this T value, Action<T> action) => action(value);

    public static T With<T>(this T value, Action<T> action)
    {
        action(value);
        return value;
    }

    public static (T1, T2) Combine<T1, T2>(this T1 value, T2 next) => (value, next);

    public static (T1, T2, T3) Combine<T1, T2, T3>(this (T1, T2) value, T3 next) => (value.Item1, value.Item2, next);

    public static (T1, T2, T3, T4) Combine<T1, T2, T3, T4>(this (T1, T2, T3) value, T4 next)
        => (value.Item1, value.Item2, value.Item3, next);
}

public static class TextExtensions
{
    public static string Join(this IEnumerable<string> values, string separator) => string.Join(separator, values);

    /// <summary>IRepository`1[Order] reads IRepository&lt;Order&gt;, the open definition IRepository&lt;T&gt;.</summary>
    public static string GetFriendlyName(this Type type)
    {
        var name = type.Name.Split('`')[0];
        return type.IsGenericType ? $"{name}<{type.GetGenericArguments().Select(GetFriendlyName).Join(", ")}>" : name;
    }
}
