// Stand-in for the Android host (Mono.Android): Android.OS - the main looper (the UI loop), Handler,
// Bundle, Build, Process, binders, parcel descriptors.
//
// The UI loop: Looper.MainLooper owns one queue. Looper.Loop() runs it on the calling thread until
// Looper.MainLooper.Quit() (Process.KillProcess quits it too). While it runs, that thread carries a
// SynchronizationContext that posts to the queue, so `await` in activity code resumes on the UI
// thread as on Android. An exception that escapes a queued action ends the loop, as an uncaught
// exception on Android's main thread ends the app: it is printed and kept in Looper.CRASH.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		private static readonly Looper MAIN = new Looper();

		/* the exception that ended the loop, if one did */
		public static System.Exception CRASH;

		private readonly Queue<Action> queue = new Queue<Action>();
		private Thread thread;
		private bool quitting;

		private Looper()
		{
		}

		public static Looper MainLooper { get { return MAIN; } }

		public bool IsCurrentThread { get { return thread == Thread.CurrentThread; } }

		/* true while a thread runs the loop */
		public bool isRunning()
		{
			lock (queue)
				return thread != null;
		}

		/* runs the main loop on the calling thread until Quit */
		public static void Loop()
		{
			MAIN.run();
		}

		private void run()
		{
			lock (queue)
			{
				thread = Thread.CurrentThread;
				quitting = false;
				CRASH = null;
			}
			SynchronizationContext before = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext());
			try
			{
				while (true)
				{
					Action next;
					lock (queue)
					{
						while (queue.Count == 0 && !quitting)
							Monitor.Wait(queue);
						if (quitting)
							break;
						next = queue.Dequeue();
					}
					try
					{
						next();
					}
					catch (System.Exception ex)
					{
						CRASH = ex;
						System.Console.Error.WriteLine("FATAL EXCEPTION: main");
						System.Console.Error.WriteLine(ex.ToString());
						break;
					}
				}
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(before);
				lock (queue)
				{
					thread = null;
					queue.Clear();
					Monitor.PulseAll(queue);
				}
			}
		}

		public void Quit()
		{
			lock (queue)
			{
				quitting = true;
				Monitor.PulseAll(queue);
			}
		}

		internal void post(Action action)
		{
			lock (queue)
			{
				queue.Enqueue(action);
				Monitor.PulseAll(queue);
			}
		}

		/* runs inline when already on the UI thread, else queues */
		internal void runOrPost(Action action)
		{
			if (IsCurrentThread)
				action();
			else
				post(action);
		}

		/* for the host and tests: runs the action on the UI thread and waits for it */
		public void runAndWait(Action action)
		{
			if (IsCurrentThread)
			{
				action();
				return;
			}
			System.Exception failure = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim(false))
			{
				post(() => {
					try
					{
						action();
					}
					catch (System.Exception ex)
					{
						failure = ex;
					}
					finally
					{
						done.Set();
					}
				});
				while (!done.Wait(100))
				{
					if (!isRunning())
						throw new InvalidOperationException("The UI loop is not running");
				}
			}
			if (failure != null)
				throw new InvalidOperationException("UI action failed: " + failure.Message, failure);
		}

		private sealed class LooperSynchronizationContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
				MAIN.post(() => d(state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				MAIN.runAndWait(() => d(state));
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		private readonly Looper looper;

		public Handler(Looper looper)
		{
			this.looper = looper;
		}

		public bool Post(Action action)
		{
			looper.post(action);
			return true;
		}
	}

	public sealed class Bundle : Java.Lang.Object
	{
		private readonly Dictionary<string, object> map = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public Bundle(Bundle other)
		{
			foreach (KeyValuePair<string, object> pair in other.map)
				map[pair.Key] = pair.Value;
		}

		public bool ContainsKey(string key) { return map.ContainsKey(key); }
		public void Remove(string key) { map.Remove(key); }

		internal void put(string key, object value) { map[key] = value; }

		internal T get<T>(string key, T defaultValue)
		{
			object value;
			return map.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
		}
	}

	public enum BuildVersionCodes
	{
		Lollipop = 21,
		LollipopMr1 = 22,
		M = 23,
		N = 24,
		NMr1 = 25,
		O = 26,
		OMr1 = 27,
		P = 28,
		Q = 29,
		R = 30,
	}

	public static class Build
	{
		public static class VERSION
		{
			/* the stand-in device is Android 10 */
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.Q; } }
		}
	}

	public static class Process
	{
		public static int MyPid()
		{
			return System.Environment.ProcessId;
		}

		/* killing the own process ends the host: its UI loop stops */
		public static void KillProcess(int pid)
		{
			if (pid == MyPid())
				Android.App.Application.quitHost();
		}
	}

	/* named by `using Environment = Android.OS.Environment;` lines only */
	public class Environment : Java.Lang.Object
	{
	}

	public interface IBinder : Android.Runtime.IJavaObject
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}

	public class ParcelFileDescriptor : Java.Lang.Object
	{
		public Java.IO.FileDescriptor FileDescriptor { get; private set; }

		private readonly FileStream stream;

		internal ParcelFileDescriptor(FileStream stream)
		{
			this.stream = stream;
			FileDescriptor = new Java.IO.FileDescriptor(stream);
		}

		public void Close()
		{
			stream.Dispose();
		}
	}

	public sealed class ParcelUuid : Java.Lang.Object
	{
		public Java.Util.UUID Uuid { get; private set; }

		public ParcelUuid(Java.Util.UUID uuid)
		{
			Uuid = uuid;
		}

		public static ParcelUuid FromString(string uuid)
		{
			return new ParcelUuid(Java.Util.UUID.FromString(uuid));
		}

		public override string ToString()
		{
			return Uuid.ToString();
		}
	}
}
