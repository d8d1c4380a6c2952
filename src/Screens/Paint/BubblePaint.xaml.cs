/*
 * Hosts the paint screen. It installs the document templates into a converter, ties two toolbar
 * flags to the view model and moves toolbars and content margins to suit orientation and
 * advertisement height. A new binding context binds the flags. A flag change goes through the
 * static callbacks to the instance handlers, which fill or clear a toolbar and then recompute
 * margins. Resizes also recompute margins. Advertisement setup is queued on the main thread and
 * sets the height that later margin work reads.
 */
using PaintCraft.Converters;
using PaintCraft.Screens.Paint.Controls;
using PaintCraft.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BubblePaint : ContentView
    {
        /// <summary>
        /// Follows the context's ShowDynamicBar one way once OnBindingContextChanged binds it. A
        /// change fills or empties the dynamic toolbar and recomputes margins.
        /// </summary>
        public bool ShowDynamicBar
        {
            get { return (bool)GetValue(ShowDynamicBarProperty); }
            set { SetValue(ShowDynamicBarProperty, value); }
        }

        /// <summary>
        /// Follows the context's ShowSelectionBar one way. A change adds or removes the selection
        /// bar's view.
        /// </summary>
        public bool ShowSelectionBar
        {
            get { return (bool)GetValue(ShowSelectionBarProperty); }
            set { SetValue(ShowSelectionBarProperty, value); }
        }

        public BubblePaint()
        {
            InitializeComponent();

            // The document area shows what the template factories build: the bitmap canvas for
            // image and GIF documents, the animation viewer for animation documents.
            var documentTemplates = (DocumentToResourceConverter)Resources["DocumentToResourceConverter"];
            documentTemplates.PaintDocumentTemplate = new ControlTemplate(CreateCanvasTemplate().CreateContent);
            documentTemplates.AnimationDocumentTemplate = new ControlTemplate(CreateAnimationTemplate().CreateContent);
            PartContent.BubblePaint = this;
            // Queued rather than called directly, so it runs after construction. Until it runs,
            // the advertisement container keeps its default height request.
            Dispatcher.BeginInvokeOnMainThread(InitializeAdvertisement);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            IBubbleService service = ServiceProvider.GetService<IBubbleService>();

            // When bubbled and not minimized, children get the usable screen size instead of the
            // allocated one. The int casts drop fractions, so a width of 411.4 becomes 411.
            if (service.IsBubbled && !service.IsMinimized)
            {
                Size usableSize = service.GetUsableScreenSize();
                base.LayoutChildren(x, y, (int)usableSize.Width, (int)usableSize.Height);
            }
            else
                base.LayoutChildren(x, y, width, height);
        }

        protected override void OnBindingContextChanged()
        {
            // The base call runs first, so the context has propagated before the bindings below
            // read it.
            base.OnBindingContextChanged();

            // With no context both bars are forced off, and each callback clears its toolbar.
            if (BindingContext == null)
            {
                SetValue(ShowDynamicBarProperty, false);
                SetValue(ShowSelectionBarProperty, false);
            }
            else
            {
                Binding showDynamicBinding = new Binding("ShowDynamicBar");
                showDynamicBinding.Mode = BindingMode.OneWay;
                // Setting the source explicitly points the binding at the context itself. Each
                // context change replaces the earlier binding on the same property.
                showDynamicBinding.Source = BindingContext;
                SetBinding(ShowDynamicBarProperty, showDynamicBinding);

                Binding showSelectionBinding = new Binding("ShowSelectionBar");
                showSelectionBinding.Mode = BindingMode.OneWay;
                showSelectionBinding.Source = BindingContext;
                SetBinding(ShowSelectionBarProperty, showSelectionBinding);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Rerunning after each size change lets a portrait/landscape flip move the toolbar.
            InvalidateDynamicBar();
        }

        private void OnShowDynamicBarChanged(bool isVisible)
        {
            PartDynamicToolbar.IsVisible = isVisible;

            if (isVisible)
            {
                // The cast assumes the context is a PaintViewModel with a selected document. The
                // tools' view is added before margins are recomputed.
                PaintViewModel viewModel = (PaintViewModel)BindingContext;
                PartDynamicToolbar.Children.Add(viewModel.SelectedDocument.DynamicTools.View);
            }
            else
                PartDynamicToolbar.Children.Clear();

            InvalidateDynamicBar();
        }

        /// <summary>
        /// Portrait puts the 60-unit toolbar along the bottom, so content gets 66 bottom margin (60
        /// plus the usual 6). Landscape puts it on the right with 66 right margin. Each branch runs
        /// only when the toolbar is not yet in that orientation, which avoids re-applying it on
        /// every resize; a hidden toolbar is in neither, so showing it again applies its margins.
        /// Without the toolbar at the bottom, content keeps the advertisement's height below it.
        /// </summary>
        private void InvalidateDynamicBar()
        {
            if (!PartDynamicToolbar.IsVisible)
            {
                PartDynamicToolbar.HorizontalOptions = LayoutOptions.End;
                PartDynamicToolbar.VerticalOptions = LayoutOptions.End;
                // HeightRequest defaults to -1 in Xamarin.Forms, so without an advertisement
                // Math.Max gives 0 and the bottom margin is 6. A 50-unit ad gives 56.
                PartContent.Margin = new Thickness(72, 72, 6, 6 + Math.Max(0, PartAdvertisementsContainer.HeightRequest));
                PartAppbar.Margin = new Thickness(66, 0, 0, 0);
            }
            else if (Width < Height && PartDynamicToolbar.HorizontalOptions.Equals(LayoutOptions.FillAndExpand) == false)
            {
                PartDynamicToolbar.HorizontalOptions = LayoutOptions.FillAndExpand;
                PartDynamicToolbar.VerticalOptions = LayoutOptions.End;
                PartDynamicToolbar.HeightRequest = 60;
                PartDynamicToolbar.WidthRequest = -1;

                PartContent.Margin = new Thickness(72, 72, 6, 66);
                PartAppbar.Margin = new Thickness(66, 0, 0, 0);
            }
            else if (Width > Height && PartDynamicToolbar.VerticalOptions.Equals(LayoutOptions.FillAndExpand) == false)
            {
                PartDynamicToolbar.HorizontalOptions = LayoutOptions.End;
                PartDynamicToolbar.VerticalOptions = LayoutOptions.FillAndExpand;
                PartDynamicToolbar.HeightRequest = -1;
                PartDynamicToolbar.WidthRequest = 60;

                PartContent.Margin = new Thickness(72, 72, 66, 6 + Math.Max(0, PartAdvertisementsContainer.HeightRequest));
                PartAppbar.Margin = new Thickness(66, 0, 60, 0);
            }
        }

        private void OnShowSelectionBarChanged(bool isVisible)
        {
            // Showing needs the view model. Hiding with no context still clears the toolbar,
            // because the else path never touches the view model.
            if (BindingContext == null && isVisible)
                return;

            PaintViewModel viewModel = (PaintViewModel)BindingContext;

            if (isVisible)
                PartSelectionToolbar.Children.Add(viewModel.SelectionBar.View);
            else
                PartSelectionToolbar.Children.Clear();
        }

        public static void OnShowDynamicBarChanged(BindableObject bindable, object oldValue, object newValue)
        {
            BubblePaint contentView = bindable as BubblePaint;
            // A bindable that is not a BubblePaint is ignored. The new value is unboxed as bool.
            contentView?.OnShowDynamicBarChanged((bool)newValue);
        }

        public static void OnShowSelectionBarChanged(BindableObject bindable, object oldValue, object newValue)
        {
            BubblePaint view = bindable as BubblePaint;
            view?.OnShowSelectionBarChanged((bool)newValue);
        }

        // ADVERTISEMENT
        private void InitializeAdvertisement()
        {
            ILicenseService licenseService = ServiceProvider.GetService<ILicenseService>();

            if (!licenseService.ShowAdvertisements())
                return;

            // Phones reserve 50 units and other idioms 90, so on a tablet the content's bottom
            // margin becomes 96.
            int height = Device.Idiom == TargetIdiom.Phone ? 50 : 90;

            PartAdvertisementsContainer.HeightRequest = height;
            // Horizontal toolbars sit 66 units below the top and end above the advertisement
            // strip.
            PartHorizontalToolbars.Margin = new Thickness(0, 66, 0, height);
            PartContent.Margin = new Thickness(72, 72, 6, 6 + height);
        }

        private void OnAdsClicked(object sender, EventArgs e)
        {
            // Clicks only act while bubbled. They minimize the view model when the context is a
            // PaintViewModel, and otherwise do nothing.
            if (ServiceProvider.GetService<IBubbleService>().IsBubbled)
            {
                PaintViewModel viewModel = BindingContext as PaintViewModel;

                if (viewModel != null)
                {
                    viewModel.IsMinimized = true;
                }
            }
        }
    }
}
