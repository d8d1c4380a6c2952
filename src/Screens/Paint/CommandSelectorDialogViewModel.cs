/*
 * Builds a dialog in which a command is picked from a fixed list and can then be given a position
 * placeholder. The dialog starts from the part's current command text. The view binds to this
 * object, so every edit to Command refreshes it.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
	public class CommandSelectorDialogViewModel : DialogViewModel
	{
		private string command;

		public CommandSelectorDialogViewModel(CommandResourceDialogViewModel owner, CommandResourcePartDialogViewModel part)
			: base(owner, Resources.Strings.AnimationCommandTitle)
		{
			command = part.Command;
			AllCommands = GetAllCommands();
			ItemPressCommand = new Command<string>(OnItemPress);
			PositionCommand = new DelegateCommand(OnPosition);

			View = new CommandSelectorDialog
			{
				BindingContext = this
			};
		}

		public List<string> AllCommands { get; }

		public string Command
		{
			get => command;
			set
			{
				command = value;
				// Raising the notification is what updates the bound view after both item presses
				// and position presses.
				OnPropertyChanged(nameof(Command));
			}
		}

		public ICommand ItemPressCommand { get; }

		public ICommand PositionCommand { get; }

		private void OnItemPress(string item)
		{
			// Picking an item replaces any existing text and adds a trailing space, so "say"
			// becomes "say ".
			Command = item + " ";
		}

		/// <summary>
		/// Each dialog gets a new list of the same ten names.
		/// </summary>
		private List<string> GetAllCommands()
		{
			var result = new List<string>();

			result.Add("summon");
			result.Add("teleport");
			result.Add("time");
			result.Add("weather");
			result.Add("camerashake");
			result.Add("say");
			result.Add("playsound");
			result.Add("playanimation");
			result.Add("particle");
			result.Add("alwaysday");

			return result;
		}

		private void OnPosition()
		{
			// This appends rather than replaces, and repeated presses stack, so "say " becomes
			// "say  {Pos}".
			Command += " {Pos}";
		}
	}
}
