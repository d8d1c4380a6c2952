/*
 * Edits an ordered list of translation steps and a repeat amount for an animation frame dialog.
 * The constructor loads any existing transformation and selects its last step. Add and delete keep
 * exactly one step selected by routing through OnCoordinatePress, and new steps go right after the
 * selection. Invalidate re-evaluates whether delete is available after the list changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using PaintCraft.Resources;
using PaintCraft.StaticExtensions;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
	public class AnimationTranslationDialogViewModel : DialogViewModel
	{
		#region Translation Coordinate View Model

		public class TranslationCoordinate : ClassPropertyChanged
		{
			public Translation Id { get; set; }

			/// <summary>
			/// The file name comes from the enum member's name, so each Translation value needs a
			/// matching Move image resource.
			/// </summary>
			public string Image => $"Move{Id}.png";

			private bool isSelected;
			public bool IsSelected
			{
				get { return isSelected;  }
				set
				{
					isSelected = value;
					OnPropertyChanged();
				}
			}
		}
		#endregion

		private ObservableCollection<TranslationCoordinate> allCoordinates = new ObservableCollection<TranslationCoordinate>();
		public ObservableCollection<TranslationCoordinate> AllCoordinates
		{
			get { return allCoordinates;  }
			set
			{
				allCoordinates = value;
				OnPropertyChanged();
			}
		}

		private int amount = 1;
		public int Amount
		{
			get { return amount; }
			set
			{
				amount = value;
				OnPropertyChanged();
			}
		}

		public AnimationTranslationDialogViewModel(AnimationResourceDialogViewModel owner, AnimationTranslationTransformation translation) : base (owner, Strings.FramesMove)
		{
			CoordinatePressCommand = new Command(OnCoordinatePress);
			ItemPressCommand = new Command(OnItemPress);
            AmountPressCommand = new Command(OnAmountPress);
            ItemDeleteCommand = new DelegateCommand(OnItemDelete, CanDeleteItem);

            // With no existing transformation the amount stays 1 and the list starts empty.
            if (translation != null)
            {
				Amount = translation.Amount;
                translation.Translations.ForEach(t => AllCoordinates.Add(new TranslationCoordinate{ Id = t}));
            }

            if (AllCoordinates.Any())
            {
                // Selecting the last step makes the next added step append at the end.
                AllCoordinates.Last().IsSelected = true;
            }
			View = new AnimationTranslationDialog {BindingContext = this};
			Invalidate();
		}

		#region Helpers

	    public ICommand CoordinatePressCommand { get; }
		public ICommand ItemPressCommand { get; }
        public ICommand AmountPressCommand { get; }
        public DelegateCommand ItemDeleteCommand { get; }

	    public TranslationCoordinate SelectedCoordinate
	    {
		    get { return AllCoordinates.FirstOrDefault(c => c.IsSelected); }
	    }

		protected override void OnOkCommand()
		{
			base.OnOkCommand();


        }

		private void OnCoordinatePress(object item)
		{
			// Selection is by reference, so an item that is not in the list clears every
			// selection.
			AllCoordinates.ForEach(c => c.IsSelected = c == item);
		}


        private void OnAmountPress(object item)
        {
            // Any parameter other than "Up", including null, decrements, and the amount is kept
            // within 1 to 20.
            if (item?.ToString() == "Up")
            {
                Amount = Math.Min(20, Amount + 1);
            }
            else
            {
                Amount = Math.Max(1, Amount - 1);
            }
        }

        private void OnItemDelete()
	    {
		    if (SelectedCoordinate == null)
		    {
			    return;
		    }
		    // The index is taken before removal so that the neighbour sliding into that slot gets
		    // selected. Deleting index 1 of 4 selects the old index 2. Deleting the last of 3
		    // leaves index 2 past the end, so the new last item is chosen.
		    var index = AllCoordinates.IndexOf(SelectedCoordinate);

            AllCoordinates.Remove(SelectedCoordinate);

		    if (!AllCoordinates.Any())
		    {
			    // With the list empty nothing is selected, so this disables delete.
			    Invalidate();
			    return;
		    }

			var newItem = index <= AllCoordinates.Count-1 ? AllCoordinates[index] : AllCoordinates.Last();
			OnCoordinatePress(newItem);
		    Invalidate();
	    }

        private bool CanDeleteItem()
        {
            return SelectedCoordinate != null;
        }

		private void OnItemPress(object item)
		{
            // The parameter must be a Translation member name, or Enum.Parse throws.
            var t = (Translation)Enum.Parse(typeof(Translation), item.ToString());
		    // With no selection the index is Count-1. On an empty list both sides are -1, so the
		    // step is appended.
		    var index = SelectedCoordinate != null ? AllCoordinates.IndexOf(SelectedCoordinate) : AllCoordinates.Count - 1;
			var newItem = new TranslationCoordinate {Id = t};
		    if (index == AllCoordinates.Count - 1)
		    {
				AllCoordinates.Add(newItem);
		    }
		    else
		    {
			    AllCoordinates.Insert(index + 1, newItem);
		    }
			
			OnCoordinatePress(newItem);
			Invalidate();
		}


		private void Invalidate()
		{
			// Re-runs CanDeleteItem so the delete button follows the current selection.
			ItemDeleteCommand?.RaiseCanExecute();
		}

		#endregion
	}
}
