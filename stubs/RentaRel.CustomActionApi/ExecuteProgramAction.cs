// Stand-in for the host's plug-in API (RentaRel.CustomActionApi): the base of an action that runs a program.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RentaRel.CustomActionApi
{
	/// <summary>
	/// Runs the program from <see cref="GetExecutablePath"/> with the arguments from <see cref="GetCommandLine"/>,
	/// sends its output as messages and lets <see cref="InterpretResult"/> judge its exit code.
	/// </summary>
	public abstract class ExecuteProgramAction : StandardAction
	{
		/// <summary>When set, the program's error output is sent after it ends rather than line by line.</summary>
		public bool DelayStdErr { get; set; }

		public abstract string GetExecutablePath();

		/// <summary>Adds the program's arguments; false stops the action before the program runs.</summary>
		public virtual bool GetCommandLine(CommandLineBuilder commandLine) => true;

		/// <summary>Whether the step succeeded: by default when the program ended with 0.</summary>
		public virtual bool InterpretResult(int exitCode) => exitCode == 0;

		public override bool Execute()
		{
			var path = GetExecutablePath();
			if (File.Exists(path))
				path = Path.GetFullPath(path);
			var commandLine = new CommandLineBuilder();
			if (!GetCommandLine(commandLine))
				return false;

			SendMessage("Running " + path + " " + commandLine, MessageType.Verbose);
			var start = new ProcessStartInfo(path, commandLine.ToString())
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			var delayed = new List<string>();
			using (var process = new Process { StartInfo = start })
			{
				process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (delayed) SendMessage(e.Data); };
				process.ErrorDataReceived += (s, e) =>
				{
					if (e.Data == null) return;
					lock (delayed)
					{
						if (DelayStdErr) delayed.Add(e.Data);
						else SendMessage(e.Data, MessageType.Warning);
					}
				};
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				process.WaitForExit();
				foreach (var line in delayed)
					SendMessage(line, MessageType.Warning);
				return InterpretResult(process.ExitCode);
			}
		}
	}
}
