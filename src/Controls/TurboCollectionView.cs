/*
 * Implements a CollectionView whose built-in selection mode is turned off. Instead, the view
 * changes SelectedItems itself from touch events that its item effects forward. It keeps realized
 * child containers in Containers and links each container's TurboCollectionEffect back to itself.
 * It keeps each effect's IsSelected and ShowSelection flags in step when the selection or
 * IsMultiSelection changes. A tap toggles an item, a long press adds an item and enters
 * multi-selection, and ActiveItem follows the latest selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PaintCraft.StaticExtensions;
using Xamarin.Forms;

namespace PaintCraft.Controls
{
    public class TurboCollectionView : CollectionView
    {
        public static readonly BindableProperty IsMultiSelectionProperty =
            BindableProperty.Create(nameof(IsMultiSelection), typeof(bool), typeof(TurboCollectionView), null,
                BindingMode.OneWay);

        /// <summary>
        /// Holds the child elements currently added, so selection flags can be pushed to each of
        /// them.
        /// </summary>
        public IList<Element> Containers { get; } = new List<Element>();

        public static readonly BindableProperty ActiveItemProperty =
            BindableProperty.Create(nameof(ActiveItem), typeof(object), typeof(TurboCollectionView), null,
                BindingMode.OneWay);

        public TurboCollectionView()
        {
            SelectionMode = SelectionMode.None;
        }

        public object ActiveItem
        {
            get { return GetValue(ActiveItemProperty); }
            set { SetValue(ActiveItemProperty, value); }
        }

        public bool IsMultiSelection
        {
            get => (bool)GetValue(IsMultiSelectionProperty);
            set => SetValue(IsMultiSelectionProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            Containers.Add(child);
            var effect = child.Effects.OfType<TurboCollectionEffect>().FirstOrDefault();
            if (effect != null)
            {
                effect.View = this;
                // A newly added container may show an item that is already selected, so its flags
                // are set from the current state.
                TurboCollectionEffect.SetIsSelected(child, SelectedItems.Contains(child.BindingContext));
                TurboCollectionEffect.SetShowSelection(child, IsMultiSelection);
            }
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            base.OnChildRemoved(child, oldLogicalIndex);
            var effect = child.Effects.OfType<TurboCollectionEffect>().FirstOrDefault();
            if (effect != null)
            {
                // Clears the flags so a removed container does not keep stale selection state.
                TurboCollectionEffect.SetIsSelected(child, false);
                TurboCollectionEffect.SetShowSelection(child, false);
            }

            Containers.Remove(child);
        }

        internal void OnTouch(Element element) => Select(element, false);

        internal void OnLongTouch(Element element, TurboCollectionViewLongPressArgs args)
        {
            Select(element, true);
            if (!IsMultiSelection)
            {
                IsMultiSelection = true;
            }
        }

        internal void OnDrag(Element element) =>
            TurboCollectionEffect.GetDragCommand(element)?.Execute(element.BindingContext);

        private void Select(Element element, bool force)
        {
            var context = element.BindingContext;
            // Compares by reference against both SelectedItem and SelectedItems.
            var isAlreadySelected = SelectedItem == context || SelectedItems.Contains(context);
            var newSelected = !isAlreadySelected;

            // unselect others if single selection
            if (!IsMultiSelection)
            {
                // In single mode, selecting B while A is selected removes A first, which leaves at
                // most the tapped item.
                SelectedItems.Where(i => i != context).ToList().ForEach(i => SelectedItems.Remove(i));
            }

            // handle selection
            if (!(force && isAlreadySelected))
            {
                if (newSelected)
                {
                    SelectedItems.Add(context);
                    ActiveItem = context; // keep last selection as active
                }
                else if (!newSelected && SelectedItems.Count == 1)
                {
                    // we're trying to unselect the only one
                }
                else if (!newSelected)
                {
                    SelectedItems.Remove(context);
                    // Setting null first makes sure a change is raised even if the first remaining
                    // item was already ActiveItem. For example, with A, B and C selected and B
                    // active, tapping B makes A active.
                    ActiveItem = null;
                    ActiveItem = SelectedItems.FirstOrDefault();
                }
            }

            // For example, in multi mode with two items selected, tapping one removes it, which
            // leaves one item and drops back to single mode.
            if (!newSelected && !force)
            {
                // only one element is left selected
                if (SelectedItems.Count == 1)
                {
                    IsMultiSelection = false;
                }
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs args)
        {
            base.OnSelectionChanged(args);
            // Clears the flags before setting them, so every container ends up matching
            // SelectedItems.
            Containers.Where(c => !SelectedItems.Contains(c.BindingContext)).ToList()
                .ForEach(e => TurboCollectionEffect.SetIsSelected(e, false));

            
            Containers.Where(c => SelectedItems.Contains(c.BindingContext)).ToList()
                .ForEach(e => TurboCollectionEffect.SetIsSelected(e, true));


            // An empty selection always leaves multi-selection. When exactly one item is selected,
            // that item becomes the active one.
            if (!args.CurrentSelection.Any())
            {
                IsMultiSelection = false;
            }
            else
            {
                if (args.CurrentSelection.Count == 1 && ActiveItem != args.CurrentSelection.First())
                {
                    ActiveItem = args.CurrentSelection.First();
                }
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsMultiSelection))
            {
                // Pushes the new mode to every container before the base notification runs.
                Containers.ForEach(c => TurboCollectionEffect.SetShowSelection(c, IsMultiSelection));
            }

            base.OnPropertyChanged(propertyName);
        }
    }

    public class TurboCollectionViewLongPressArgs
    {
        public bool DragHandle { get; set; }
    }
}
