using System;
using System.IO;
using Xunit;

// The engine stand-in keeps one scene per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the host program's scene on typed commands and returns what it printed.
/// </summary>
public sealed class Play : IDisposable
{
	readonly TextWriter _console = Console.Out;
	readonly StringWriter _output = new StringWriter();

	public Play()
	{
		Console.SetOut(_output);
		Host = new GameHost();
	}

	public GameHost Host { get; private set; }

	public string Run(params string[] commands)
	{
		_output.GetStringBuilder().Clear();
		foreach (string command in commands)
			Host.Run(command);
		return _output.ToString();
	}

	public void Dispose()
	{
		Console.SetOut(_console);
	}
}
