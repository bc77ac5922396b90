// Runs the built game as a player does: a fresh data folder, typed commands, the printed lines back.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

public class Player : IDisposable
{
	public readonly string Data;
	public readonly string Net;
	// the device's locale (LC_ALL), e.g. "de_DE.UTF-8"; the machine's when null
	public string Culture;
	Process process;
	readonly StringBuilder output = new StringBuilder();
	int done, sent, mark;

	public Player(string net = null, string data = null)
	{
		Data = data ?? Fresh();
		Net = net ?? Fresh();
	}

	public static string Fresh()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	// starts the program; commands go in with Send, and Finish closes the input and returns all it printed
	public Player Start(params string[] options)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = Data,
		};
		if (Culture != null)
			info.Environment["LC_ALL"] = Culture;
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Game.dll"));
		foreach (string option in new[] { "--data", Data, "--net", Net, "--seed", "1" }.Concat(options))
			info.ArgumentList.Add(option);
		output.Clear();
		done = sent = mark = 0;
		process = Process.Start(info);
		process.ErrorDataReceived += (s, e) => { };
		process.BeginErrorReadLine();
		// the game answers each command with a ">> done:" line; the end of its output answers all
		process.OutputDataReceived += (s, e) =>
		{
			lock (output)
			{
				output.Append(e.Data == null ? "" : e.Data + "\n");
				done = e.Data == null ? int.MaxValue : done + (e.Data.StartsWith(">> done:") ? 1 : 0);
				Monitor.PulseAll(output);
			}
		};
		process.BeginOutputReadLine();
		return this;
	}

	public Player Send(string commands)
	{
		process.StandardInput.Write(commands.Trim() + "\n");
		process.StandardInput.Flush();
		sent += commands.Split('\n').Select(l => l.Trim()).Count(l => l.Length > 0 && !l.StartsWith("//"));
		return this;
	}

	// waits until every command sent is done, so programs sharing the network folder can take turns
	public void Await()
	{
		lock (output)
			while (done < sent)
				if (!Monitor.Wait(output, 30000))
					throw new TimeoutException("no answer:\n" + output);
	}

	public string Output
	{
		get { lock (output) return output.ToString(); }
	}

	// what it printed since the last Read
	public string Read()
	{
		lock (output)
		{
			string text = output.ToString(mark, output.Length - mark);
			mark = output.Length;
			return text;
		}
	}

	public string Finish(int seconds = 120)
	{
		process.StandardInput.Close();
		if (!process.WaitForExit(seconds * 1000))
		{
			process.Kill(true);
			throw new TimeoutException("the game did not end; it printed:\n" + Output);
		}
		process.WaitForExit();
		return Output;
	}

	public void Dispose()
	{
		process.StandardInput.Close();
		if (!process.WaitForExit(10000))
			process.Kill(true);
	}

	// one whole run: start, type the script, read what was printed
	public string Play(string script, params string[] options)
	{
		return Start(options).Send(script).Finish();
	}
}
