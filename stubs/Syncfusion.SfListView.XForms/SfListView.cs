// Stands in for Syncfusion's SfListView (Syncfusion.SfListView.XForms, paid, not served): builds one row per item
// of ItemsSource from ItemTemplate; tapping a row (its TapGestureRecognizer) raises ItemTapped with the item.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) { ItemData = itemData; }

        public object ItemData { get; }
    }

    public class SfListView : ContentView
    {
        /// <summary>
        /// In this stub, the rows are rebuilt only when ItemsSource or ItemTemplate is set or
        /// RefreshView is called; unlike Syncfusion's SfListView, adding or removing items in the
        /// same collection does not show.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).RefreshView());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).RefreshView());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Only stored in this stub: no row is ever selected.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>Rebuilds the rows from ItemsSource.</summary>
        public void RefreshView()
        {
            var rows = new StackLayout();
            if (ItemsSource != null && ItemTemplate != null)
            {
                foreach (var item in ItemsSource)
                {
                    var content = ItemTemplate.CreateContent();
                    var row = content as View ?? ((ViewCell)content).View;
                    row.BindingContext = item;
                    row.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() => ItemTapped?.Invoke(this, new ItemTappedEventArgs(item)))
                    });
                    rows.Children.Add(row);
                }
            }
            Content = rows;
        }
    }
}
