/*
 * Builds the dialog's layout in code: a 3x3 grid of direction buttons, a distance stepper with a
 * delete button, and a scrollable wrap of items bound to AllCoordinates, with commands taken from
 * the binding context.
 */
using PaintCraft.Resources;

using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public partial class AnimationTranslationDialog : ContentView
    {
        private Grid PartCollectionView;
        private WrapLayout PartCollectionTranslationView;

        private void InitializeComponent()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;

            var translationButtonStyle = new Style(typeof(ImageButton))
            {
                BasedOn = (Style)Application.Current.Resources["DefaultImageButton"]
            };
            var pressedTrigger = new Trigger(typeof(ImageButton))
            {
                Property = ClickEffect.IsPressedProperty,
                Value = true
            };
            pressedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#37a947") });
            translationButtonStyle.Triggers.Add(pressedTrigger);
            var releasedTrigger = new Trigger(typeof(ImageButton))
            {
                Property = ClickEffect.IsPressedProperty,
                Value = false
            };
            releasedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#48d05b") });
            translationButtonStyle.Triggers.Add(releasedTrigger);
            translationButtonStyle.Setters.Add(new Setter { Property = ImageButton.CornerRadiusProperty, Value = 8 });
            Resources.Add("TranslationButton", translationButtonStyle);

            var dialogView = new ContentView();
            dialogView.SetDynamicResource(StyleProperty, "DialogStyle");
            dialogView.MinimumHeightRequest = 500;

            var rootGrid = new Grid
            {
                ColumnSpacing = 20,
                RowSpacing = 0,
                Padding = new Thickness(10),
                WidthRequest = 400
            };
            rootGrid.SetDynamicResource(BackgroundColorProperty, "App_Background");
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var topGrid = new Grid();
            Grid.SetRow(topGrid, 0);
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            PartCollectionView = new Grid { HorizontalOptions = LayoutOptions.Center };
            for (int i = 0; i < 3; i++)
            {
                PartCollectionView.RowDefinitions.Add(new RowDefinition { Height = 50 });
            }
            for (int i = 0; i < 3; i++)
            {
                PartCollectionView.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            }
            AddTranslationButton("MoveTopLeft.png", 0, 0, "TopLeft");
            AddTranslationButton("MoveTop.png", 0, 1, "Top");
            AddTranslationButton("MoveTopRight.png", 0, 2, "TopRight");
            AddTranslationButton("MoveLeft.png", 1, 0, "Left");
            AddTranslationButton("MoveStop.png", 1, 1, "Stop");
            AddTranslationButton("MoveRight.png", 1, 2, "Right");
            AddTranslationButton("MoveDownLeft.png", 2, 0, "DownLeft");
            AddTranslationButton("MoveDown.png", 2, 1, "Down");
            AddTranslationButton("MoveDownRight.png", 2, 2, "DownRight");
            topGrid.Children.Add(PartCollectionView);

            var settingsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(settingsGrid, 1);
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var distanceLabel = new Label
            {
                Text = Strings.Distance,
                Margin = new Thickness(0, 0, 0, 6),
                TextColor = Color.LightGray,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };
            settingsGrid.Children.Add(distanceLabel);

            var amountLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(amountLayout, 1);

            var stepDownButton = new ImageButton { Source = "StepDown.png" };
            stepDownButton.SetBinding(ClickEffect.CommandProperty, "AmountPressCommand");
            stepDownButton.SetValue(ClickEffect.CommandParameterProperty, "Down");
            stepDownButton.SetDynamicResource(StyleProperty, "DefaultImageButton");
            stepDownButton.Effects.Add(new ClickEffect());
            amountLayout.Children.Add(stepDownButton);

            var amountLabel = new Label
            {
                WidthRequest = 80,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(2)
            };
            amountLabel.SetBinding(Label.TextProperty, "Amount");
            amountLabel.SetDynamicResource(BackgroundColorProperty, "App_Border");
            amountLabel.TextColor = Color.White;
            amountLabel.FontSize = 16;
            amountLayout.Children.Add(amountLabel);

            var stepUpButton = new ImageButton { Source = "StepUp.png" };
            stepUpButton.SetBinding(ClickEffect.CommandProperty, "AmountPressCommand");
            stepUpButton.SetValue(ClickEffect.CommandParameterProperty, "Up");
            stepUpButton.SetDynamicResource(StyleProperty, "DefaultImageButton");
            stepUpButton.Effects.Add(new ClickEffect());
            amountLayout.Children.Add(stepUpButton);
            settingsGrid.Children.Add(amountLayout);

            var toolsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(toolsLayout, 2);

            var toolsLabel = new Label
            {
                Text = Strings.Tools,
                Margin = new Thickness(0, 6, 0, 0),
                TextColor = Color.LightGray,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };
            toolsLayout.Children.Add(toolsLabel);

            var deleteButton = new ImageButton
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = "DeleteFrame.png"
            };
            deleteButton.SetBinding(IsEnabledProperty, "ItemDeleteCommand.CanExecuteValue");
            deleteButton.SetBinding(ClickEffect.CommandProperty, "ItemDeleteCommand");
            deleteButton.SetValue(ClickEffect.CommandParameterProperty, "Down");
            deleteButton.SetDynamicResource(StyleProperty, "DefaultImageButton");
            deleteButton.Effects.Add(new ClickEffect());
            toolsLayout.Children.Add(deleteButton);
            settingsGrid.Children.Add(toolsLayout);

            topGrid.Children.Add(settingsGrid);
            rootGrid.Children.Add(topGrid);

            var framesGrid = new Grid();
            Grid.SetRow(framesGrid, 1);
            framesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            framesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var framesLabel = new Label
            {
                Text = Strings.FramesMoveTo,
                Margin = new Thickness(0, 6, 0, 6),
                TextColor = Color.LightGray,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };
            framesGrid.Children.Add(framesLabel);

            var scrollView = new ScrollView { Orientation = ScrollOrientation.Vertical };
            Grid.SetRow(scrollView, 1);

            PartCollectionTranslationView = new WrapLayout { MinimumHeightRequest = 50 };
            PartCollectionTranslationView.SetBinding(BindableLayout.ItemsSourceProperty, "AllCoordinates");
            PartCollectionTranslationView.SetValue(WrapLayout.ColumnSpacingProperty, 4d);
            PartCollectionTranslationView.SetValue(WrapLayout.RowSpacingProperty, 4d);

            BindableLayout.SetItemTemplate(PartCollectionTranslationView, CreateCoordinateTemplate());

            scrollView.Content = PartCollectionTranslationView;
            framesGrid.Children.Add(scrollView);
            rootGrid.Children.Add(framesGrid);

            dialogView.Content = rootGrid;
            Content = dialogView;
        }

        private void AddTranslationButton(string source, int row, int column, string direction)
        {
            var button = new ImageButton { Source = source };
            Grid.SetRow(button, row);
            Grid.SetColumn(button, column);
            button.SetValue(ClickEffect.CommandParameterProperty, direction);
            // Binds through PartCollectionView's BindingContext, so that grid must be created
            // before any call here.
            button.SetBinding(ClickEffect.CommandProperty, new Binding("BindingContext.ItemPressCommand", source: PartCollectionView));
            button.SetDynamicResource(StyleProperty, "TranslationButton");
            button.Effects.Add(new ClickEffect());
            PartCollectionView.Children.Add(button);
        }
    }
}
