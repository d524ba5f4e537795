// Stand-in for the Unity player (the host program, not rebuilt): it does the player's part and no more. It creates
// the first scene's script (LoaderScreen) on a GameObject, runs frames of the engine stand-in in real time, then
// sends OnApplicationPause(true) and OnApplicationQuit to every object, as the player does when the app is left.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace UnityPlayer
{
	public static class Player
	{
		public const float FrameTime = 1f / 30f;

		/// <summary>
		/// Usage: UnityPlayer [--seconds N | --frames N] [--data DIR] [--vk-user FILE] [--api-url URL]
		/// </summary>
		public static int Main(string[] args)
		{
			int frames = (int)(10 / FrameTime);
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				string value = args[i + 1];
				switch (args[i])
				{
				case "--seconds": frames = (int)(float.Parse(value, CultureInfo.InvariantCulture) / FrameTime); break;
				case "--frames": frames = int.Parse(value, CultureInfo.InvariantCulture); break;
				case "--data": EngineHost.DataFolder = value; break;
				case "--vk-user": com.belsafen.tech.vk.VKManager.UserFile = value; break;
				case "--api-url": SetApiUrl(value); break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			Run(frames, true);
			return 0;
		}

		/// <summary>The game's server address, through the game's own setting, which it honours with Debug.UIAllowed.</summary>
		public static void SetApiUrl(string url)
		{
			ObvaLin.Core.GameCore.allowDebugUI = true;
			ObvaLin.VKSocialProvider.vkApiUrl = url;
		}

		/// <summary>Opens the first scene, runs the frames (paced to real time when asked) and leaves the app.</summary>
		public static void Run(int frames, bool realTime)
		{
			new GameObject("LoaderScreen").AddComponent<ObvaLin.LoaderScreen>();
			var clock = Stopwatch.StartNew();
			for (int frame = 1; frame <= frames; frame++)
			{
				EngineHost.RunFrame(FrameTime);
				int wait = (int)(frame * FrameTime * 1000 - clock.ElapsedMilliseconds);
				if (realTime && wait > 0)
					Thread.Sleep(wait);
			}
			Quit();
		}

		public static void Quit()
		{
			EngineHost.SendToAll("OnApplicationPause", true);
			EngineHost.SendToAll("OnApplicationQuit");
		}
	}
}
