// The start: runs the game from its first scene (or --scene), places --with components, and feeds the script's input.
using System;
using System.IO;
using UnityEngine;

public static class Program {

	public static int Main(string[] args) {
		string scene = null, script = null;
		string[] with = new string[0];
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--scene" && i + 1 < args.Length) {
				scene = args[++i];
			} else if (args[i] == "--with" && i + 1 < args.Length) {
				with = args[++i].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			} else if (args[i] == "--script" && i + 1 < args.Length) {
				script = args[++i];
			} else {
				Console.Error.WriteLine("usage: Player [--scene NAME] [--with TYPE,...] [--script FILE]");
				return 2;
			}
		}
		Stage.Start(scene, with);
		TextReader input = script != null ? new StreamReader(script) : Console.In;
		Run(input);
		Console.WriteLine("stopped at " + Time.time.ToString("0.00") + " s in scene " + Application.loadedLevelName);
		return 0;
	}

	/// Runs the script's commands: wait SECONDS, press KEY, hold KEY, release KEY, type TEXT, send OBJECT METHOD TEXT, quit.
	public static void Run(TextReader input) {
		string line;
		while (!Engine.quitRequested && (line = input.ReadLine()) != null) {
			line = line.Trim();
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
			switch (command) {
				case "":
					break;
				case "wait":
					Stage.Wait(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "press":
					Stage.Press(Key(argument));
					break;
				case "hold":
					Input.SetKey(Key(argument), true);
					break;
				case "release":
					Input.SetKey(Key(argument), false);
					break;
				case "type":
					Input.SetInputString(argument);
					Stage.Frames(1);
					break;
				case "send":
					// The web page's part: a message with its text to the object of that name.
					string[] words = argument.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
					GameObject target = words.Length > 1 ? GameObject.Find(words[0]) : null;
					if (target == null) {
						Console.WriteLine("no such object: " + argument);
						break;
					}
					target.SendMessage(words[1], words.Length > 2 ? words[2] : null);
					Stage.Frames(1);
					break;
				case "quit":
					return;
				default:
					Console.WriteLine("unknown command: " + line);
					break;
			}
		}
	}

	static KeyCode Key(string name) {
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}
}
