// The host's text screen: prints what the current page, its popups and alerts show, and runs the typed
// commands (tap, hold, type, enter, pick, back, menu, save, notify, sleep, resume, screen) on the UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace POST.Host
{
	public static class Screen
	{
		public const string Help = "tap|hold <text or name>, type <name or placeholder> <text>, enter [name], pick <name> <item>, back, menu, save <name> <file.png>, notify alert|trade, sleep, resume, screen, quit";
		/// <summary>
		/// Lists show at most this many rows; the rest are only counted.
		/// </summary>
		public static int MaxRows = 40;
		static readonly List<string> notes = new List<string>();
		static readonly Dictionary<Type, FieldInfo[]> fieldsOf = new Dictionary<Type, FieldInfo[]>();
		static HashSet<object> shown = new HashSet<object>();
		static InputView lastTyped;
		static Picker opened;
		static readonly ConditionalWeakTable<Picker, Picker> focusable = new ConditionalWeakTable<Picker, Picker>();
		static readonly ConditionalWeakTable<ListView, List<(Cell Cell, DataTemplate Template, object Source, object Item)>> recycled =
			new ConditionalWeakTable<ListView, List<(Cell, DataTemplate, object, object)>>();

		class Hit { public object El; public string Text, Name; public Action Act; }

		class Walk
		{
			public readonly List<string> Lines = new List<string>();
			public readonly List<Hit> Hits = new List<Hit>();
			public readonly HashSet<object> Shown = new HashSet<object>();
			public readonly Dictionary<Element, string> Names = new Dictionary<Element, string>();
			public readonly Dictionary<Cell, Action> RowTaps = new Dictionary<Cell, Action>();

			void Line(int d, string s) { if (!string.IsNullOrWhiteSpace(s)) Lines.Add(new string(' ', 2 * d) + s); }
			void Add(object el, string text, Action act = null) =>
				Hits.Add(new Hit { El = el, Text = text, Name = el is Element e && Names.TryGetValue(e, out var n) ? n : null, Act = act });

			// Maps the app's fields (x:Name, code-behind fields) of a page, view or cell to their names.
			void Learn(object owner)
			{
				for (var t = owner.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
				{
					if (!fieldsOf.TryGetValue(t, out var fs))
						fieldsOf[t] = fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.Where(f => typeof(Element).IsAssignableFrom(f.FieldType)).ToArray();
					foreach (var f in fs)
						if (f.GetValue(owner) is Element e && !Names.ContainsKey(e)) { Names[e] = f.Name; Hook(e as Picker); }
				}
			}

			public void Page(Page p, int d)
			{
				if (p == null) return;
				Shown.Add(p);
				Learn(p);
				switch (p)
				{
					case FlyoutPage f:
						if (f.IsPresented) { Line(d, "== menu =="); Page(f.Flyout, d + 1); }
						else Shown.Add(f.Flyout);
						Page(f.Detail, d);
						break;
					case NavigationPage n:
						Page(n.CurrentPage, d);
						break;
					case TabbedPage t:
						View(NavigationPage.GetTitleView(t), d);
						Line(d, "tabs: " + string.Join(" | ", t.Children.Select(c => c == t.CurrentPage ? "[" + c.Title + "]" : c.Title)));
						foreach (var c in t.Children) Add(c, c.Title, () => t.CurrentPage = c);
						Page(t.CurrentPage, d);
						break;
					case ContentPage c:
						var tools = new List<ToolbarItem>();
						for (Element e = c; e is Page pp; e = e is Rg.Plugins.Popup.Pages.PopupPage ? null : e.Parent) tools.AddRange(pp.ToolbarItems);
						foreach (var ti in tools) Add(ti, Clean(ti.Text), ((IMenuItemController)ti).Activate);
						if (c.Title != null || tools.Count > 0)
							Line(d, "# " + c.Title + (tools.Count > 0 ? "   [" + string.Join(" | ", tools.Select(ti => Clean(ti.Text))) + "]" : ""));
						View(NavigationPage.GetTitleView(c), d + 1);
						View(c.Content, d + 1);
						break;
				}
			}

			public void View(View v, int d)
			{
				Hook(v as Picker);
				if (v == null || !v.IsVisible) return;
				var leaf = Enter(v);
				if (leaf != null) { Line(d, leaf); return; }
				if (v is ListView lv) Rows(lv, d);
				else if (v is Grid g)
					foreach (var row in g.Children.GroupBy(Grid.GetRow).OrderBy(r => r.Key)) Group(row.OrderBy(Grid.GetColumn).ToList(), d);
				else if (v is StackLayout s && s.Orientation == StackOrientation.Horizontal) Group(s.Children, d);
				else foreach (var c in Kids(v)) View(c, v is Frame ? d + 1 : d);
			}

			static IEnumerable<View> Kids(View v) => v is ContentView cv ? new[] { cv.Content } : v is ScrollView sv ? new[] { sv.Content }
				: v is Grid g ? g.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn)
				: v is Layout l ? ((ILayoutController)l).Children.OfType<View>() : Enumerable.Empty<View>();

			// Side by side views go on one line when each is small; otherwise each gets its own lines.
			void Group(IList<View> views, int d)
			{
				var vis = views.Where(x => x.IsVisible).ToList();
				if (vis.Count > 1 && vis.All(x => Leaves(x) <= 4)) Line(d, string.Join("  ", vis.Select(Inline).Where(x => x != "")));
				else foreach (var x in vis) View(x, d);
			}

			int Leaves(View v) => v == null || !v.IsVisible ? 0 : v is ListView ? 99 : Leaf(v) != null ? 1 : Kids(v).Sum(Leaves);

			string Inline(View v)
			{
				if (v == null || !v.IsVisible) return "";
				return Enter(v) ?? string.Join("  ", Kids(v).Select(Inline).Where(x => x != ""));
			}

			// Notes a view as a target (a leaf by its text, a named container by its name); returns a leaf's text.
			string Enter(View v)
			{
				Learn(v);
				var leaf = Leaf(v);
				if (leaf != null || Names.ContainsKey(v)) Add(v, leaf);
				return leaf;
			}

			string Leaf(View v)
			{
				string name = Names.TryGetValue(v, out var n) ? n : null;
				switch (v)
				{
					case Label l: return Clean(l.FormattedText?.ToString() ?? l.Text);
					case Button b: return "<" + Clean(b.Text) + ">";
					case Entry e: return Input(e, name, e.Placeholder, e.IsPassword);
					case Editor e: return Input(e, name, e.Placeholder, false);
					case Picker p: return "(" + (p.Title ?? name) + ": " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-") + " v)";
					case Switch s: return "(" + name + ": " + (s.IsToggled ? "on" : "off") + ")";
					case CheckBox c: return "[" + (c.IsChecked ? "x" : " ") + "] " + name;
					case ActivityIndicator a: return a.IsRunning ? "(busy)" : "";
					case ImageButton ib: return "<" + (name ?? (ib.Source as FileImageSource)?.File) + ">";
					case Image i: return i.GestureRecognizers.Count > 0 ? "[" + (name ?? (i.Source as FileImageSource)?.File) + "]" : "";
					case WebView w: return "web: " + (w.Source as UrlWebViewSource)?.Url;
					case BoxView _: return "";
					case Layout _: case ListView _: return null;
					default: return "[" + v.GetType().Name + " " + name + "]";
				}
			}

			static string Input(InputView e, string name, string placeholder, bool password) =>
				"[" + (placeholder ?? name) + ": " + (password ? new string('*', e.Text?.Length ?? 0) : e.Text) + "]";

			void Rows(ListView lv, int d)
			{
				var items = lv.TemplatedItems;
				View(lv.Header as View, d);
				void Row(Cell cell, Action tap)
				{
					Shown.Add(cell);
					// Every row up to MaxRows counts as on screen, so each gets its appearing
					// event the first time a walk reaches it rather than as it scrolls into view.
					if (!shown.Contains(cell)) cell.SendAppearing();
					Learn(cell);
					RowTaps[cell] = tap;
					string text = cell is ViewCell vc ? Inline(vc.View) : cell is TextCell tc ? Clean(tc.Text + " " + tc.Detail)
						: cell is SwitchCell sc ? sc.Text + ": " + (sc.On ? "on" : "off") : cell.ToString();
					Add(cell, text);
					Line(d + 1, (cell.BindingContext != null && cell.BindingContext == lv.SelectedItem ? "> " : "- ") + text);
				}
				for (int i = 0; i < Math.Min(items.Count, MaxRows); i++) { int ii = i; var c = RowCell(lv, i); Row(c, () => lv.NotifyRowTapped(ii, c)); }
				if (items.Count > MaxRows) Line(d + 1, "... " + (items.Count - MaxRows) + " more");
				View(lv.Footer as View, d);
			}

			// A recycling list makes a new cell on each read. Like a phone, the host keeps one cell a row and, when the
			// row's item or the list changes, binds it again between a disappearing and an appearing (cells fill their labels then).
			static Cell RowCell(ListView lv, int i)
			{
				if (lv.CachingStrategy == ListViewCachingStrategy.RetainElement) return lv.TemplatedItems[i];
				var items = (ITemplatedItemsList<Cell>)lv.TemplatedItems;
				var kept = recycled.GetOrCreateValue(lv);
				object item = items.ListProxy[i], source = lv.ItemsSource;
				var template = lv.TemplatedItems.SelectDataTemplate(item);
				if (i < kept.Count && kept[i].Template == template)
				{
					var (cell, _, oldSource, oldItem) = kept[i];
					if (oldSource == source && oldItem == item) return cell;
					bool on = shown.Contains(cell);
					if (on) cell.SendDisappearing();
					items.UpdateContent(cell, i);
					if (on) cell.SendAppearing();
					kept[i] = (cell, template, source, item);
					return cell;
				}
				if (i < kept.Count) kept.RemoveRange(i, kept.Count - i);
				kept.Add((lv.TemplatedItems[i], template, source, item));
				return kept[i].Cell;
			}

			public void Popups()
			{
				foreach (var p in PopupNavigation.Instance.PopupStack)
				{
					Line(0, "== popup ==");
					Add(p, "background", () => p.SendBackgroundClick());
					Page(p, 1);
				}
			}

			public void Alerts()
			{
				if (opened != null)
				{
					Line(0, "== pick: " + (opened.Title ?? Names.GetValueOrDefault(opened)) + " ==");
					Line(1, string.Join("  ", opened.Items));
					Add(opened, null);
				}
				if (Headless.Alert is var a && a != null)
				{
					Line(0, "== alert: " + a.Title + " ==");
					Line(1, a.Message);
					Line(1, string.Join("  ", new[] { a.Accept, a.Cancel }.Where(b => b != null).Select(b => "<" + b + ">")));
					if (a.Accept != null) Add(a, a.Accept, () => { Headless.Alert = null; a.SetResult(true); });
					if (a.Cancel != null) Add(a, a.Cancel, () => { Headless.Alert = null; a.SetResult(false); });
				}
				if (Headless.Sheet is var s && s != null)
				{
					var buttons = new[] { s.Destruction }.Concat(s.Buttons ?? new string[0]).Append(s.Cancel).Where(b => b != null).ToList();
					Line(0, "== choose: " + s.Title + " ==");
					Line(1, string.Join("  ", buttons.Select(b => "<" + b + ">")));
					foreach (var b in buttons) Add(s, b, () => { Headless.Sheet = null; s.SetResult(b); });
				}
			}
		}

		static string Clean(string s) =>
			s == null ? "" : Regex.Replace(Regex.Replace(s, "[\uE000-\uF8FF]", ""), @"\s*\n\s*", " / ").Trim();

		// Walks what is on screen; pages and cells that came into view appear, those that left disappear.
		static Walk Take()
		{
			var w = new Walk();
			w.Page(Application.Current?.MainPage, 0);
			w.Popups();
			w.Alerts();
			// Pages and cells appear or disappear according to whether this walk reached them,
			// compared with the set the last walk reached.
			var (gone, come) = (shown.Where(o => !w.Shown.Contains(o)).ToList(), w.Shown.Where(o => !shown.Contains(o)).ToList());
			shown = w.Shown;
			foreach (var o in gone)
				if (o is Page p) ((IPageController)p).SendDisappearing(); else ((Cell)o).SendDisappearing();
			// IsPlatformEnabled, which a platform renderer sets on a phone, is set here as each
			// page first shows.
			foreach (var p in come.OfType<Page>()) { p.IsPlatformEnabled = true; ((IPageController)p).SendAppearing(); }
			return w;
		}

		internal static void Sync() { if (Application.Current?.MainPage != null) Take(); }

		public static void Note(string s) { lock (notes) notes.Add(s); }

		public static string Render() => Headless.Run(() =>
		{
			var text = string.Join("\n", Take().Lines);
			lock (notes) { text += string.Concat(notes.Select(n => "\n(" + n + ")")); notes.Clear(); }
			return text;
		});

		// Runs one command, waits for the app to settle and returns the screen (or an error line, then the screen).
		public static string Do(string command)
		{
			string error = null;
			var before = Headless.LastError;
			try { Headless.Run(() => Run(command.Trim())); }
			catch (Exception e) { error = "! " + e.Message + "\n"; }
			Headless.Settle();
			if (Headless.LastError != before) error += "! " + Headless.LastError.GetType().Name + ": " + Headless.LastError.Message + "\n";
			try { return error + Render(); }
			catch (Exception e) { return error + "! screen: " + e; }
		}

		// Renders until the screen shows text (for tests); throws with the last screen after ms.
		public static string WaitFor(string text, int ms = 10000)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (var s = Render(); ; s = Render())
			{
				if (s.Contains(text)) return s;
				if (clock.ElapsedMilliseconds > ms) throw new TimeoutException("\"" + text + "\" not shown:\n" + s);
				System.Threading.Thread.Sleep(100);
			}
		}

		static void Run(string command)
		{
			var parts = command.Split(' ', 2);
			string verb = parts[0].ToLowerInvariant(), arg = parts.Length > 1 ? parts[1].Trim() : "";
			var app = Application.Current;
			var w = Take();
			switch (verb)
			{
				case "": case "screen": break;
				case "tap": Tap(Find(w, arg), w, false); break;
				case "hold": Tap(Find(w, arg), w, true); break;
				case "type":
					var (entry, text) = Split<InputView>(w, arg);
					entry.Text = text;
					lastTyped = entry;
					break;
				case "enter":
					((Entry)(arg == "" ? lastTyped : Split<Entry>(w, arg).el)).SendCompleted();
					break;
				case "pick":
					var (picker, item) = Split<Picker>(w, arg);
					int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => Same(i, item)) ?? picker.Items.FirstOrDefault(i => Has(i, item)));
					picker.SelectedIndex = index >= 0 ? index : throw new ArgumentException("no item " + item);
					if (picker == opened) Open(null);
					break;
				case "back": Back(app); break;
				case "menu":
					var fp = app.MainPage as FlyoutPage ?? throw new InvalidOperationException("no menu");
					fp.IsPresented = !fp.IsPresented;
					break;
				case "save":
					var (view, file) = Split<View>(w, arg);
					if (view is OxyPlot.Xamarin.Forms.PlotView pv) pv.SavePng(file, 720, 480);
					else if (view is SKCanvasView cv)
					{
						// A canvas that was never laid out gets a fixed 360 by 240 size before its
						// snapshot is taken.
						if (cv.Width > 0) cv.InvalidateSurface(); else cv.SetCanvasSize(360, 240);
						using (var png = cv.Snapshot.Encode(SKEncodedImageFormat.Png, 100)) File.WriteAllBytes(file, png.ToArray());
					}
					else throw new ArgumentException(arg + " is no chart");
					Note("saved " + file);
					break;
				// The user taps a notification: an alert triggered, or a trade done.
				case "notify":
					if (Same(arg, "alert")) ((App)app).GotoAlertPage();
					else if (Same(arg, "trade")) ((App)app).GotoTradeDonePage();
					else throw new ArgumentException("notify alert|trade");
					break;
				case "sleep": app.SendSleep(); break;
				case "resume": app.SendResume(); break;
				default: throw new ArgumentException("unknown command; " + Help);
			}
		}

		static bool Same(string a, string b) => string.Equals(a?.Trim(), b, StringComparison.OrdinalIgnoreCase);
		static bool Has(string a, string b) => a != null && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;

		// Popups are searched first (top one first), then the page; exact name or text first, then part of a text.
		static IEnumerable<Hit> Ordered(Walk w) =>
			w.Hits.Where(h => h.El is Xamarin.Forms.Internals.AlertArguments || h.El is Xamarin.Forms.Internals.ActionSheetArguments)
				.Concat(PopupNavigation.Instance.PopupStack.Reverse().SelectMany(p => w.Hits.Where(h => Within(h.El, p))))
				.Concat(w.Hits).Distinct();

		static bool Within(object el, Page p) { for (var e = el as Element; e != null; e = e.Parent) if (e == p) return true; return false; }

		static Hit Find(Walk w, string key, Func<Hit, bool> ok = null)
		{
			var hits = Ordered(w).Where(ok ?? (h => true)).ToList();
			return hits.FirstOrDefault(h => Same(h.Name, key) || Same(h.Text, key) || Same(h.Text, "<" + key + ">"))
				?? hits.FirstOrDefault(h => Has(h.Text, key))
				?? throw new ArgumentException("nothing shows \"" + key + "\"");
		}

		// Splits "<name or label> <rest>" at the longest leading words that name an element of type T.
		static (T el, string rest) Split<T>(Walk w, string arg) where T : class
		{
			var words = arg.Split(' ');
			for (int n = words.Length; n > 0; n--)
			{
				var key = string.Join(" ", words.Take(n));
				var hit = Ordered(w).FirstOrDefault(h => h.El is T && (Same(h.Name, key)
					|| h.El is Entry e && Same(e.Placeholder, key) || h.El is Editor ed && Same(ed.Placeholder, key) || h.El is Picker p && Same(p.Title, key)));
				if (hit != null) return ((T)hit.El, string.Join(" ", words.Skip(n)));
			}
			throw new ArgumentException("no " + typeof(T).Name + " named in \"" + arg + "\"");
		}

		// A tap or long press goes to the touched element or the nearest container that handles it.
		static void Tap(Hit hit, Walk w, bool hold)
		{
			// A hit with its own action, such as a tab or an alert button, runs that action only
			// for a tap; a hold always walks up looking for a long-press handler.
			if (hit.Act != null && !hold) { hit.Act(); return; }
			for (var e = hit.El is ViewCell vc ? vc.View : hit.El as Element; e != null && !(e is Page); e = e.Parent)
			{
				if (e is GesturesContentView g && g.RaiseGesture(hold ? GestureType.LongPress : GestureType.SingleTap)) return;
				if (hold) continue;
				// A Button laid later over the same grid cell covers what is under it.
				if (e is View under && under.Parent is Grid grid && grid.Children.SkipWhile(c => c != under).Skip(1).OfType<Button>()
					.FirstOrDefault(b => Grid.GetRow(b) == Grid.GetRow(under) && Grid.GetColumn(b) == Grid.GetColumn(under)) is Button cover) { cover.SendClicked(); return; }
				switch (e)
				{
					case Button b: b.SendClicked(); return;
					case ImageButton ib: ((IButtonController)ib).SendClicked(); return;
					case Switch s: s.IsToggled = !s.IsToggled; return;
					case CheckBox c: c.IsChecked = !c.IsChecked; return;
					case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer t: t.SendTapped(v); return;
					case Cell cell when w.RowTaps.TryGetValue(cell, out var row): row(); return;
				}
			}
			throw new InvalidOperationException("\"" + hit.Text + "\" does not respond to " + (hold ? "hold" : "tap"));
		}

		// A picker focused by code opens its list, as on a phone (hidden ones are found by their fields).
		static void Hook(Picker p)
		{
			if (p == null || focusable.TryGetValue(p, out _)) return;
			focusable.Add(p, p);
			p.FocusChangeRequested += (s, e) => { if (e.Focus) Open(p); e.Result = true; };
		}

		// Opens a picker's list (or closes the open one with null); the picker is focused while its list shows.
		static void Open(Picker picker)
		{
			((IElementController)opened)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
			opened = picker;
			((IElementController)picker)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
		}

		/// <summary>
		/// Back closes an open picker list first, then the top popup, then an open menu. When the
		/// main page does not handle it, the app stays open and only a note says it would have
		/// left.
		/// </summary>
		static void Back(Application app)
		{
			var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
			if (opened != null) Open(null);
			else if (top != null) { if (!top.SendBackButtonPressed()) PopupNavigation.Instance.RemovePageAsync(top); }
			else if (app.MainPage is FlyoutPage f && f.IsPresented) f.IsPresented = false;
			else if (!app.MainPage.SendBackButtonPressed()) Note("back would leave the app");
		}
	}
}
