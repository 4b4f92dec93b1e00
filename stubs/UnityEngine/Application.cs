// Stand-in for Unity's application, time, logging, settings and device services: Application, Time, Debug, PlayerPrefs, Screen, SystemInfo, Input, Handheld, Social, ScreenCapture, SceneManager.
// Nothing here reaches a device: input is never pressed, the screen is a fixed portrait phone screen, and time is the Engine's simulated time.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public enum RuntimePlatform
	{
		LinuxPlayer = 13,
		Android = 11
	}

	public enum SystemLanguage
	{
		Chinese = 6, Dutch = 9, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23,
		Norwegian = 25, Portuguese = 28, Russian = 30, Spanish = 34, Swedish = 35, ChineseSimplified = 40, ChineseTraditional = 41
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		public static string dataPath { get { return AppContext.BaseDirectory; } }

		/// <summary>Where the game's saved data lives; the Player and the tests set it, so that a second start finds the first one's data.</summary>
		public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", "Tacticz");

		/// <summary>The last URL the game opened (there is no browser here).</summary>
		public static string LastOpenedURL { get; private set; }

		public static void OpenURL(string url)
		{
			LastOpenedURL = url;
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			Engine.quit();
		}

		internal static void log(string condition, string stack_trace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stack_trace, type);
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get { return time; } }
		public static float unscaledDeltaTime { get { return deltaTime; } }
		public static float realtimeSinceStartup { get { return time; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		internal static int frameCount { get; private set; }
		private static double s_skipped;

		internal static void advance(float seconds)
		{
			frameCount++;
			deltaTime = seconds;
			time = (float)(frameCount * (double)seconds + s_skipped);
		}

		/// <summary>Time passing with no frame (the application in the background).</summary>
		internal static void skip(float seconds)
		{
			time += seconds;
			s_skipped += seconds;
		}

		internal static void reset()
		{
			s_skipped = 0.0;
			frameCount = 0;
			time = 0f;
			deltaTime = 0f;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { write(LogType.Log, message); }
		public static void Log(object message, Object context) { write(LogType.Log, message); }
		public static void LogWarning(object message) { write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { write(LogType.Warning, message); }
		public static void LogError(object message) { write(LogType.Error, message); }
		public static void LogError(object message, Object context) { write(LogType.Error, message); }

		public static void LogException(Exception exception)
		{
			Console.Out.WriteLine("[Exception] " + exception);
			Application.log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		/// <summary>Pauses the editor; a player has no editor, so it only says so.</summary>
		public static void Break()
		{
			write(LogType.Log, "Debug.Break");
		}

		private static void write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Out.WriteLine("[" + type + "] " + text);
			Application.log(text, "", type);
		}
	}

	/// <summary>Values kept in memory and saved as JSON in Application.persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		private const string FILE_NAME = "PlayerPrefs.json";
		private static Dictionary<string, string> s_values;

		private static Dictionary<string, string> Values
		{
			get
			{
				if (s_values == null)
				{
					string file = Path.Combine(Application.persistentDataPath, FILE_NAME);
					s_values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return s_values;
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			return Values.TryGetValue(key, out string value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(Path.Combine(Application.persistentDataPath, FILE_NAME), JsonConvert.SerializeObject(Values));
		}

		internal static void reload()
		{
			s_values = null;
		}
	}

	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Tacticz Player"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceType { get { return "Null"; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static bool graphicsMultiThreaded { get { return false; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static int maxTextureSize { get { return 4096; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int processorFrequency { get { return 0; } }
		public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static bool supportsAccelerometer { get { return false; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}

	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		P = 112,
		KeypadEnter = 271,
		F12 = 293,
		RightControl = 305,
		LeftControl = 306,
		Menu = 319
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
	}

	/// <summary>No keyboard, mouse or touch screen here: nothing is ever pressed. The Player calls what the input code would call.</summary>
	public static class Input
	{
		public static bool multiTouchEnabled { get; set; }
		public static int touchCount { get { return 0; } }
		public static Vector3 mousePosition { get { return new Vector3(0f, 0f, 0f); } }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static float GetAxis(string axisName) { return 0f; }

		public static Touch GetTouch(int index)
		{
			throw new ArgumentException("Index out of bounds.");
		}
	}

	public static class Handheld
	{
		/// <summary>How many times the device was asked to vibrate.</summary>
		public static int Vibrations { get; private set; }

		public static void Vibrate()
		{
			Vibrations++;
		}
	}

	public static class Social
	{
		/// <summary>The platform's achievements screen; there is no platform service here, so it only says so.</summary>
		public static void ShowAchievementsUI()
		{
			Debug.Log("Social.ShowAchievementsUI");
		}
	}

	public static class ScreenCapture
	{
		/// <summary>Nothing is drawn, so there is nothing to capture; it only says so.</summary>
		public static void CaptureScreenshot(string filename, int superSize)
		{
			Debug.Log("ScreenCapture.CaptureScreenshot: " + filename);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>The scene the Player loaded.</summary>
		public static string ActiveSceneName { get; set; } = "Main";

		public static Scene GetActiveScene()
		{
			return new Scene { name = ActiveSceneName };
		}
	}
}

namespace UnityEngine.Profiling
{
	/// <summary>Unity's profiler; the files only import its namespace.</summary>
	public static class Profiler
	{
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>Unity's assertions; the files only import its namespace.</summary>
	public static class Assert
	{
	}
}

namespace UnityEngine.Serialization
{
	/// <summary>Unity's field rename attribute; the files only import its namespace.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class FormerlySerializedAsAttribute : Attribute
	{
	}
}
