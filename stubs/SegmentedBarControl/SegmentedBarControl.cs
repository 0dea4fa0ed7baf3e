// Replaces SegmentedBarControl (NuGet, not served): a row of text segments (Children) with a line under the selected
// one (ItemSelected), above the view's Content. Tapping a segment or setting ItemSelected selects it and raises
// SelectedItemChanged (only on a change of the selection). As the control does when shown, it starts on its first
// segment: after its segments are set, once the page's current work is done, unless a segment is selected by then.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SegmentedBarControl
{
    public class SegmentedBarControl : ContentView
    {
        public static readonly BindableProperty ChildrenProperty =
            BindableProperty.Create(nameof(Children), typeof(List<string>), typeof(SegmentedBarControl), null, propertyChanged: (b, o, n) => ((SegmentedBarControl)b).OnChildrenChanged());

        public static readonly BindableProperty ItemSelectedProperty =
            BindableProperty.Create(nameof(ItemSelected), typeof(string), typeof(SegmentedBarControl), null, propertyChanged: (b, o, n) => ((SegmentedBarControl)b).OnItemSelectedChanged((string)n));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SegmentedBarControl), Color.Black, propertyChanged: (b, o, n) => ((SegmentedBarControl)b).UpdateSegments());

        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedBarControl), Color.Black, propertyChanged: (b, o, n) => ((SegmentedBarControl)b).UpdateSegments());

        public static readonly BindableProperty SelectedLineColorProperty =
            BindableProperty.Create(nameof(SelectedLineColor), typeof(Color), typeof(SegmentedBarControl), Color.Black, propertyChanged: (b, o, n) => ((SegmentedBarControl)b).UpdateSegments());

        public static readonly BindableProperty AutoScrollProperty =
            BindableProperty.Create(nameof(AutoScroll), typeof(bool), typeof(SegmentedBarControl), false);

        readonly StackLayout bar = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        readonly ScrollView scroll;

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        public SegmentedBarControl()
        {
            scroll = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = bar };
            ControlTemplate = new ControlTemplate(() => new StackLayout { Spacing = 0, Children = { scroll, new ContentPresenter() } });
        }

        public List<string> Children
        {
            get => (List<string>)GetValue(ChildrenProperty);
            set => SetValue(ChildrenProperty, value);
        }

        public string ItemSelected
        {
            get => (string)GetValue(ItemSelectedProperty);
            set => SetValue(ItemSelectedProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color SelectedTextColor
        {
            get => (Color)GetValue(SelectedTextColorProperty);
            set => SetValue(SelectedTextColorProperty, value);
        }

        public Color SelectedLineColor
        {
            get => (Color)GetValue(SelectedLineColorProperty);
            set => SetValue(SelectedLineColorProperty, value);
        }

        /// <summary>Scrolls the selected segment into view.</summary>
        public bool AutoScroll
        {
            get => (bool)GetValue(AutoScrollProperty);
            set => SetValue(AutoScrollProperty, value);
        }

        void OnChildrenChanged()
        {
            bar.Children.Clear();
            var items = Children ?? new List<string>();
            foreach (var item in items)
            {
                var label = new Label { Text = item, Padding = new Thickness(12, 8), HorizontalTextAlignment = TextAlignment.Center };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => ItemSelected = item;
                label.GestureRecognizers.Add(tap);
                bar.Children.Add(new StackLayout { Spacing = 0, Children = { label, new BoxView { HeightRequest = 2 } } });
            }

            UpdateSegments();
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ItemSelected == null && items.Count > 0)
                    ItemSelected = items[0];
            });
        }

        void OnItemSelectedChanged(string item)
        {
            UpdateSegments();
            var items = Children ?? new List<string>();
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(item, items.IndexOf(item)));
        }

        void UpdateSegments()
        {
            foreach (StackLayout segment in bar.Children)
            {
                var label = (Label)segment.Children[0];
                var selected = label.Text == ItemSelected;
                label.TextColor = selected ? SelectedTextColor : TextColor;
                ((BoxView)segment.Children[1]).Color = selected ? SelectedLineColor : Color.Transparent;
                if (selected && AutoScroll && scroll.Width > 0)
                    scroll.ScrollToAsync(segment, ScrollToPosition.MakeVisible, false);
            }
        }
    }
}
