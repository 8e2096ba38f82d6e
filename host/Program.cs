// The start: one short console program doing the engine's part. It starts the engine stand-in in scene
// SceneContent, as the game's build would, and runs the commands read from standard input, one a line.
using System;
using System.IO;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using StandIn;
using UnityEngine;

namespace Host
{
	internal static class Program
	{
		static int Main(string[] args)
		{
			// Options: --data DIR (Application.dataPath), --save FILE (the save data), --seed N, --stream N (scenes but the first stream in over the run's first N frames)
			string dataPath = Path.Combine(AppContext.BaseDirectory, "../../../../src/Assets");
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--data": dataPath = args[i + 1]; break;
					case "--save": Obnotia.Modules.SStorage.filePath = args[i + 1]; break;
					case "--seed": UnityEngine.Random.seed = int.Parse(args[i + 1]); break;
					case "--stream": Engine.streamFrames = int.Parse(args[i + 1]); break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}

			// The engine creates the scene's components by type name, so the game's assembly must be loaded first.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Gui.GuiManager).TypeHandle);
			Engine.Start(Path.GetFullPath(dataPath), "SceneContent");

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Trim().Split(' ', 2);
				string arg = words.Length > 1 ? words[1] : "";
				switch (words[0])
				{
					case "":
						break;
					case "frames":
						RunFrames(int.Parse(arg));
						break;
					case "click":
						Click(arg);
						break;
					case "key":
						Engine.KeyDown(ParseKey(arg));
						Engine.Frame();
						Engine.KeyUp(ParseKey(arg));
						break;
					case "hold":
						string[] hold = arg.Split(' ');
						Engine.KeyDown(ParseKey(hold[0]));
						RunFrames(int.Parse(hold[1]));
						Engine.KeyUp(ParseKey(hold[0]));
						break;
					case "down":
						Engine.KeyDown(ParseKey(arg));
						break;
					case "up":
						Engine.KeyUp(ParseKey(arg));
						break;
					case "type":
						Engine.Type(arg);
						Engine.Frame();
						break;
					case "show":
						Show();
						break;
					case "quit":
						return 0;
					default:
						Console.WriteLine("[host] unknown command: " + line);
						break;
				}
				Console.Out.Flush();
			}
			return 0;
		}

		static void RunFrames(int count)
		{
			for (int i = 0; i < count; ++i)
				Engine.Frame();
		}

		static KeyCode ParseKey(string name)
		{
			return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		}

		// Mouse enter, down, up and leave on the mcCollision of the topmost visible clip of that name.
		static void Click(string name)
		{
			MovieClip button = Find(Stage.instance, name);
			MovieClip collision = button != null ? button.getChildByName<MovieClip>("mcCollision") : null;
			if (collision == null)
			{
				Console.WriteLine("[host] no visible clip to click: " + name);
				return;
			}
			collision.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_ENTER));
			collision.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_DOWN));
			collision.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_UP));
			collision.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_LEAVE));
		}

		static MovieClip Find(DisplayObjectContainer container, string name)
		{
			MovieClip found = null;
			for (int i = 0; i < container.numChildren; ++i)
			{
				DisplayObject child = container.getChildAt(i);
				if (!child.visible)
					continue;
				if (child.name == name && child is MovieClip)
					found = (MovieClip)child;
				if (child is DisplayObjectContainer)
					found = Find((DisplayObjectContainer)child, name) ?? found;
			}
			return found;
		}

		static void Show()
		{
			Console.WriteLine("scene " + Application.loadedLevelName);
			Gui.GuiScreen screen = Gui.GuiManager.instance != null ? Gui.GuiManager.instance.currentScreen : null;
			string screens = "screen";
			for (; screen != null; screen = screen.popup)
				screens += " " + screen.GetType().Name;
			Console.WriteLine(screens);
			Print(Stage.instance, "");
		}

		static void Print(DisplayObjectContainer container, string indent)
		{
			for (int i = 0; i < container.numChildren; ++i)
			{
				DisplayObject child = container.getChildAt(i);
				if (!child.visible)
					continue;
				if (child is TextField)
					Console.WriteLine(indent + child.name + " \"" + ((TextField)child).text + "\"");
				else if (child is MovieClip)
				{
					MovieClip clip = (MovieClip)child;
					Console.WriteLine(indent + clip.name + " " + clip.currentFrame + "/" + clip.totalFrames);
				}
				if (child is DisplayObjectContainer)
					Print((DisplayObjectContainer)child, indent + "  ");
			}
		}
	}
}
