// Stand-in for the XLabs.Forms package: GesturesContentView and the gesture interests it reports.
// The host raises a gesture with RaiseGesture (tap / hold commands).
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using XLabs.Forms.Behaviors;

// The app's XAML names the original assembly (XLabs.Forms); these map those xmlns to this one.
[assembly: XmlnsDefinition("clr-namespace:XLabs.Forms.Controls;assembly=XLabs.Forms", "XLabs.Forms.Controls")]
[assembly: XmlnsDefinition("clr-namespace:XLabs.Forms.Behaviors;assembly=XLabs.Forms", "XLabs.Forms.Behaviors")]

namespace XLabs.Forms.Controls
{
    public enum GestureType { Unknown, SingleTap, LongPress }

    public class GesturesContentView : ContentView
    {
        public static readonly BindableProperty ExcludeChildrenProperty =
            BindableProperty.Create(nameof(ExcludeChildren), typeof(bool), typeof(GesturesContentView), true);

        public bool ExcludeChildren
        {
            get => (bool)GetValue(ExcludeChildrenProperty);
            set => SetValue(ExcludeChildrenProperty, value);
        }

        public event EventHandler<GestureResult> GestureRecognized;

        // Raises GestureRecognized when an interest for the type is set; returns whether it did.
        public bool RaiseGesture(GestureType type)
        {
            if (Gestures.GetInterests(this)?.Any(i => i.GestureType == type) != true)
                return false;
            GestureRecognized?.Invoke(this, new GestureResult { GestureType = type });
            return true;
        }
    }
}

namespace XLabs.Forms.Behaviors
{
    using XLabs.Forms.Controls;

    public class GestureResult : EventArgs
    {
        public GestureType GestureType { get; set; }
    }

    public class GestureInterest : BindableObject
    {
        public static readonly BindableProperty GestureTypeProperty =
            BindableProperty.Create(nameof(GestureType), typeof(GestureType), typeof(GestureInterest), GestureType.Unknown);

        public GestureType GestureType
        {
            get => (GestureType)GetValue(GestureTypeProperty);
            set => SetValue(GestureTypeProperty, value);
        }
    }

    public class GestureCollection : List<GestureInterest> { }

    public static class Gestures
    {
        public static readonly BindableProperty InterestsProperty =
            BindableProperty.CreateAttached("Interests", typeof(GestureCollection), typeof(Gestures), null);

        public static GestureCollection GetInterests(BindableObject view) => (GestureCollection)view.GetValue(InterestsProperty);

        public static void SetInterests(BindableObject view, GestureCollection value) => view.SetValue(InterestsProperty, value);
    }
}
