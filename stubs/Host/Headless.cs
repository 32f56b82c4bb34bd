// Stands in for the Android platform of Xamarin.Forms: platform services, the main-thread loop, timers,
// the animation ticker, device info, system resources, and DisplayAlert / DisplayActionSheet.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace POST.Host
{
	public static class Headless
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly HashSet<Timer> timers = new HashSet<Timer>();
		static Thread ui;
		static long lastWork;
		public static AlertArguments Alert;
		public static ActionSheetArguments Sheet;
		public static Exception LastError;

		public static void Init()
		{
			lock (queue)
			{
				if (ui != null) return;
				ui = new Thread(Loop) { IsBackground = true, Name = "UI" };
				ui.Start();
			}
			Device.PlatformServices = new Services();
			Device.Info = new Info();
			Device.SetIdiom(TargetIdiom.Phone);
			Ticker.SetDefault(new TimerTicker());
			DependencyService.Register<ISystemResourcesProvider, Resources>();
			DependencyService.Register<IDeserializer, Properties>();
			MessagingCenter.Subscribe<Page, AlertArguments>(queue, Page.AlertSignalName, (p, a) => Alert = a);
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(queue, Page.ActionSheetSignalName, (p, a) => Sheet = a);
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new Context());
			foreach (var work in queue.GetConsumingEnumerable())
			{
				Try(work);
				if (queue.Count == 0) Try(Screen.Sync);
				Interlocked.Exchange(ref lastWork, Stopwatch.GetTimestamp());
			}
		}

		static void Try(Action a)
		{
			try { a(); }
			catch (Exception e) { LastError = e; Console.Error.WriteLine("[error] " + e); }
		}

		public static bool OnUiThread => Thread.CurrentThread == ui;

		public static void Post(Action a) => queue.Add(a);

		public static void Run(Action a) => Run<object>(() => { a(); return null; });

		public static T Run<T>(Func<T> f)
		{
			if (OnUiThread) return f();
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(() => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } });
			return done.Task.GetAwaiter().GetResult();
		}

		public static Task RunAsync(Func<Task> f) => RunAsync(async () => { await f(); return true; });

		public static Task<T> RunAsync<T>(Func<Task<T>> f)
		{
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(async () => { try { done.SetResult(await f()); } catch (Exception e) { done.SetException(e); } });
			return done.Task;
		}

		// Waits until the UI thread has been idle for quietMs (work such as network replies posts back to it), at most maxMs.
		public static void Settle(int quietMs = 300, int maxMs = 3000)
		{
			var start = Stopwatch.StartNew();
			Run(() => { });
			while (start.ElapsedMilliseconds < maxMs &&
				(queue.Count > 0 || Stopwatch.GetElapsedTime(Interlocked.Read(ref lastWork)).TotalMilliseconds < quietMs))
				Thread.Sleep(20);
		}

		class Context : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Headless.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}

		class Services : IPlatformServices
		{
			static readonly Dictionary<NamedSize, double> sizes = new Dictionary<NamedSize, double> {
				[NamedSize.Default] = 14, [NamedSize.Micro] = 10, [NamedSize.Small] = 14, [NamedSize.Medium] = 17,
				[NamedSize.Large] = 22, [NamedSize.Body] = 16, [NamedSize.Caption] = 12, [NamedSize.Header] = 96,
				[NamedSize.Title] = 24, [NamedSize.Subtitle] = 16 };
			public bool IsInvokeRequired => !OnUiThread;
			/// <summary>
			/// The theme is always Light here, whereas Android reports the device's theme.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public string RuntimePlatform => Device.Android;
			public void BeginInvokeOnMainThread(Action action) => Post(action);
			public Ticker CreateTicker() => new TimerTicker();
			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input) =>
				Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => sizes[size];
			public Color GetNamedColor(string name) => Color.Default;
			/// <summary>
			/// Only loopback URIs are fetched here; any other URI gives an empty stream at once
			/// instead of a download.
			/// </summary>
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
				uri.IsLoopback ? new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken) : Task.FromResult<Stream>(Stream.Null);
			/// <summary>
			/// Isolated storage is not available here and throws.
			/// </summary>
			public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
			/// <summary>
			/// Opening a URI only notes it on the text screen.
			/// </summary>
			public void OpenUriAction(Uri uri) => Screen.Note("open " + uri);
			public void QuitApplication() => Environment.Exit(0);
			/// <summary>
			/// Nothing is measured: the size is the given constraints capped at 360 wide and 20
			/// high, whatever the view holds.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
				new SizeRequest(new Size(Math.Min(widthConstraint, 360), Math.Min(heightConstraint, 20)));

			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => Post(() =>
				{
					if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
					else lock (timers) { timers.Remove(timer); timer.Dispose(); }
				}));
				lock (timers) timers.Add(timer);
				timer.Change(interval, Timeout.InfiniteTimeSpan);
			}
		}

		class TimerTicker : Ticker
		{
			Timer timer;
			protected override void EnableTimer() => timer = new Timer(_ => Post(() => SendSignals()), null, 16, 16);
			protected override void DisableTimer() { timer?.Dispose(); timer = null; }
		}

		class Info : DeviceInfo
		{
			public override Size PixelScreenSize => new Size(1080, 2160);
			public override Size ScaledScreenSize => new Size(360, 720);
			public override double ScalingFactor => 3;
		}

		class Resources : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		class Properties : IDeserializer
		{
			IDictionary<string, object> saved = new Dictionary<string, object>();
			public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(saved);
			public Task SerializePropertiesAsync(IDictionary<string, object> properties)
			{
				saved = new Dictionary<string, object>(properties);
				return Task.CompletedTask;
			}
		}
	}
}
