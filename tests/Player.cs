// Runs the built game as a player does: a fresh data folder, typed commands, the printed lines back.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

public class Player
{
	public readonly string Data;
	public readonly string Net;
	Process process;
	Task<string> output;

	public Player(string net = null)
	{
		Data = Fresh();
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
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Game.dll"));
		foreach (string option in new[] { "--data", Data, "--net", Net, "--seed", "1" })
			info.ArgumentList.Add(option);
		foreach (string option in options)
			info.ArgumentList.Add(option);
		process = Process.Start(info);
		output = process.StandardOutput.ReadToEndAsync();
		process.StandardError.ReadToEndAsync();
		return this;
	}

	public Player Send(string commands)
	{
		process.StandardInput.Write(commands.Trim() + "\n");
		process.StandardInput.Flush();
		return this;
	}

	public string Finish(int seconds = 120)
	{
		process.StandardInput.Close();
		if (!process.WaitForExit(seconds * 1000))
		{
			process.Kill(true);
			throw new TimeoutException("the game did not end; it printed:\n" + output.Result);
		}
		return output.Result;
	}

	// one whole run: start, type the script, read what was printed
	public string Play(string script, params string[] options)
	{
		return Start(options).Send(script).Finish();
	}
}
