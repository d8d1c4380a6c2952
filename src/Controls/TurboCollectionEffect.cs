/*
 * Declares a routing effect registered as "PaintCraft.TurboCollectionEffect" that is attached to
 * item views of a TurboCollectionView. It stores per-item attached properties: three commands and
 * two flags, IsSelected and ShowSelection, which the view writes as selection changes. When the
 * view adopts a child, it sets the effect's View. From then on, Touch, LongTouch and Drag forward
 * platform touch events to that view. Before View is set, they do nothing.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft.Controls
{
    public class TurboCollectionEffect : RoutingEffect
    {
        public TurboCollectionEffect() : base("PaintCraft.TurboCollectionEffect")
        {
        }

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TurboCollectionEffect),
                default(ICommand), BindingMode.OneWay);

        public static void SetLongPressCommand(BindableObject bindable, object value)
            => bindable?.SetValue(LongPressCommandProperty, value);

        public static ICommand GetLongPressCommand(BindableObject bindable)
            => (ICommand)bindable?.GetValue(LongPressCommandProperty);

        public static readonly BindableProperty PressCommandProperty =
            BindableProperty.CreateAttached("PressCommand", typeof(ICommand), typeof(TurboCollectionEffect),
                default(ICommand), BindingMode.OneWay);

        public static void SetPressCommand(BindableObject bindable, object value)
            => bindable?.SetValue(PressCommandProperty, value);

        public static ICommand GetPressCommand(BindableObject bindable)
            => (ICommand)bindable?.GetValue(PressCommandProperty);

        /// <summary>
        /// Of the three commands, only this one is run by TurboCollectionView (in OnDrag), with the
        /// item's BindingContext as the parameter.
        /// </summary>
        public static readonly BindableProperty DragCommandProperty =
            BindableProperty.CreateAttached("DragCommand", typeof(ICommand), typeof(TurboCollectionEffect),
                default(ICommand), BindingMode.OneWay);

        public static void SetDragCommand(BindableObject bindable, object value)
            => bindable?.SetValue(DragCommandProperty, value);

        public static ICommand GetDragCommand(BindableObject bindable)
            => (ICommand)bindable?.GetValue(DragCommandProperty);

        /// <summary>
        /// Written by TurboCollectionView so that it mirrors whether the container's BindingContext
        /// is in SelectedItems. It defaults to false.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.CreateAttached("IsSelected", typeof(bool), typeof(TurboCollectionEffect),
                default(bool), BindingMode.OneWay);

        public static void SetIsSelected(BindableObject bindable, object value)
            => bindable?.SetValue(IsSelectedProperty, value);

        public static bool GetIsSelected(BindableObject bindable)
            => (bool)bindable?.GetValue(IsSelectedProperty);

        /// <summary>
        /// Set on every tracked container to the view's IsMultiSelection value, and cleared when
        /// the container is removed. Item views can use it to show or hide selection marks.
        /// </summary>
        public static readonly BindableProperty ShowSelectionProperty =
            BindableProperty.CreateAttached("ShowSelection", typeof(bool), typeof(TurboCollectionEffect),
                default(bool), BindingMode.OneWay);

        public static void SetShowSelection(BindableObject bindable, object value)
            => bindable?.SetValue(ShowSelectionProperty, value);

        public static  bool GetShowSelection(BindableObject bindable)
            => (bool)bindable?.GetValue(ShowSelectionProperty);

        /// <summary>
        /// Assigned in TurboCollectionView.OnChildAdded. It stays null for an effect whose element
        /// was never added to such a view, which makes the forwarders below no-ops.
        /// </summary>
        internal TurboCollectionView View { get; set; }

        public void Touch(Element element) => View?.OnTouch(element);

        /// <summary>
        /// A long touch selects the item even when it is already selected, and switches the view
        /// into multi-selection mode.
        /// </summary>
        public void LongTouch(Element element, TurboCollectionViewLongPressArgs args) =>
            View?.OnLongTouch(element, args);

        public void Drag(Element element) => View?.OnDrag(element);
    }
}
