// Stand-in for the CarouselView plug-in's CarouselLayout: one child per item of ItemsSource, made
// from ItemTemplate and rebuilt whenever the bound list or its contents change.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace CarouselView.Controls.CarouselLayout
{
    /// <summary>
    /// Rebuilds every child from ItemTemplate whenever ItemsSource is set or its collection raises
    /// CollectionChanged, and gives each item's view that item as its BindingContext.
    /// </summary>
    public class CarouselLayout : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselLayout), null,
                propertyChanged: (b, o, n) => ((CarouselLayout)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }

        public CarouselLayout()
        {
            Orientation = StackOrientation.Horizontal;
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldList) oldList.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newList) newList.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null) return;
            foreach (var item in ItemsSource)
            {
                var view = (View)ItemTemplate.CreateContent();
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
