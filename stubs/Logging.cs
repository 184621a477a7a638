/*
 * Stand-in for Lantenix.Common.Logging, written from its callers in src/: a log named for its
 * source whose lines are only made when they are written. NullObjectLog writes nothing; ConsoleLog
 * writes each line to the console (or to the writer it is handed).
 */
using Lantenix.Common.ExtensionMethods;

namespace Lantenix.Common.Logging;

public interface ILog
{
    ILog For(object source);
    ILogLine This(Func<string> message);
}

public interface ILogLine
{
    ILogLine WithException(Exception exception);
    void Trace();
    void Error();
}

public class NullObjectLog : ILog, ILogLine
{
    public ILog For(object source) => this;
    public ILogLine This(Func<string> message) => this;
    public ILogLine WithException(Exception exception) => this;
    public void Trace() { }
    public void Error() { }
}

public class ConsoleLog : ILog
{
    private readonly TextWriter _output;
    private readonly string _source;

    public ConsoleLog(TextWriter? output = null) : this(output ?? Console.Out, "") { }

    private ConsoleLog(TextWriter output, string source)
    {
        _output = output;
        _source = source;
    }

    public ILog For(object source) => new ConsoleLog(_output, source.GetType().GetFriendlyName());

    public ILogLine This(Func<string> message) => new Line(this, message, null);

    private void Write(string level, Line line)
        => _output.WriteLine((_source.Length == 0 ? level : $"{level} {_source}") + $": {line.Message()}"
                             + (line.Exception == null ? "" : $" ({line.Exception.Message})"));

    private record Line(ConsoleLog Log, Func<string> Message, Exception? Exception) : ILogLine
    {
        public ILogLine WithException(Exception exception) => this with { Exception = exception };
        public void Trace() => Log.Write("Trace", this);
        public void Error() => Log.Write("Error", this);
    }
}
