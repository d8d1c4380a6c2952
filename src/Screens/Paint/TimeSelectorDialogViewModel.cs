/*
 * Dialog model for editing a time given in milliseconds as separate minute, second and millisecond
 * fields. The constructor splits the input into the three fields, and step commands move one field
 * up or down with wraparound. GetResultTime joins the fields back into milliseconds. Each field
 * setter also refreshes its zero-padded display text.
 */
using PaintCraft.Resources;
using PaintCraft.Source.Screens.Paint.Dialogs;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public class TimeSelectorDialogViewModel : DialogViewModel
    {
        bool isRelative;
        int minute, second, milisecond;
        TimeSpan span;

        public TimeSelectorDialogViewModel(IDialogOwner owner, int time): base(owner, Strings.TimeTitle)
        {
            // Only the minute, second and millisecond components are kept, so hours are dropped.
            // For example, 3,725,000 ms (1 h 2 min 5 s) shows as 02:05:000.
            span = TimeSpan.FromMilliseconds(time);
            Minute = span.Minutes;
            Second = span.Seconds;
            Milisecond = span.Milliseconds;
            StepUpCommand = new Command<string>(OnStepUp);
            StepDownCommand = new Command<string>(OnStepDown);
            View = new TimeSelectorDialog { BindingContext = this };
        }

        public int Minute 
        { 
            get => minute;
            set
            {
                minute = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MinuteDisplay));
            } 
        }

        public int Second
        {
            get => second;
            set
            {
                second = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SecondDisplay));
            }
        }

        public int Milisecond 
        {
            get => milisecond;
            set 
            {
                milisecond = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MilisecondDisplay));
            }
        }

        public string MinuteDisplay => string.Format("{0:00}", Minute);

        public string SecondDisplay => string.Format("{0:00}", Second);

        public string MilisecondDisplay => string.Format("{0:000}", Milisecond);

        public ICommand StepUpCommand { get; }

        public ICommand StepDownCommand { get; }

        public bool IsRelative 
        { 
            get => isRelative;
            set
            {
                isRelative = value;
                OnPropertyChanged();
            } 
        }

        public int GetResultTime()
        {
            // For example, 2 min 5 s 250 ms gives 125,250. IsRelative has no effect on the result.
            return (int)new TimeSpan(0, 0, minute, second, milisecond).TotalMilliseconds;
        }

        void OnStepUp(string unit)
        {
            // The command parameter must be one of the three property names; any other string is
            // ignored.
            switch (unit)
            {
                case nameof(Minute): 
                    // Minutes and seconds cycle 0 to 59, so stepping up from 59 wraps to 0.
                    Minute = minute < 59 ? ++minute : 0;
                    break;
                case nameof(Second):
                    Second = second < 59 ? ++second : 0;
                    break;
                case nameof(Milisecond):
                    // Milliseconds move in 250 ms steps and wrap after 750 back to 0. A value that
                    // isn't a multiple of 250, such as 100, stays off-grid (100 becomes 350).
                    Milisecond = milisecond < 750 ? milisecond + 250 : 0;
                    break;
            }
        }

        void OnStepDown(string unit)
        {
            switch (unit)
            {
                case nameof(Minute):
                    // Stepping down from 0 wraps to 59.
                    Minute = minute > 0 ? --minute : 59;
                    break;
                case nameof(Second):
                    Second = second > 0 ? --second : 59;
                    break;
                case nameof(Milisecond):
                    // Stepping down from below 250 wraps to 750, the last quarter-second step.
                    Milisecond = milisecond >= 250 ? milisecond - 250 : 750;
                    break;
            }
        }
    }
}
