/*
 * Lets a part show a range of frames from an animation file, which it names with a frame-line
 * string. The resource loads the file through IFileService and decodes it into frames, and the
 * static GetFrames picks frames from that list by the 1-based numbers in a parsed line. A part
 * finds its length by running its Transformations into a container that sums frame counts. Both
 * types save to and load from XML, and the resource's FromXml links each part back to itself,
 * which the part's Error check needs. Setting Resource starts a background load of a preview
 * image.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System;
using PaintCraft.Services;
using static PaintCraft.Screens.Paint.DynamicToolsViewModel;
using System.Threading.Tasks;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using PaintCraft.Source.Screens.Paint.Documents.Animation;

namespace PaintCraft.Screens.Paint
{
    public class AnimationResourcePartViewModel : ResourcePartViewModel
	{
		private string animation;

		public override int Duration
		{
			get
			{
				// The result is the summed frame count of Transform()'s parts; for example, an
				// untransformed part whose line lists 3 frames gives 3.
				return !string.IsNullOrEmpty(Animation) ? Transform().Duration : 0;
			}
		}



		public string Animation
		{
			get
			{
				return animation;
			}
			set
			{
				this.animation = value;
				this.OnPropertyChanged("Animation");
			}
		}

		/// <summary>
		/// Transform applies these in list order, but FromXml reads back only
		/// AnimationTranslationTransformation elements.
		/// </summary>
		public List<AnimationTransformation> Transformations { get; set; } = new List<AnimationTransformation>();

		internal AnimationResourceViewModel Resource { get; set; }

		public override bool Error
		{
			get
			{
				// Each read loads and decodes the whole file again through GetFrames; it reports
				// an error when the part is unlinked, the file is missing or empty, or the line
				// selects no frames.
				return string.IsNullOrEmpty(animation) || Resource == null || !Resource.GetFrames(animation).Any();
			}
		}

		/// <summary>
		/// Collects the parts that Transform produces from one source part.
		/// </summary>
		public class AnimationResourceTranformedPartViewModel
		{
			public List<AnimationResourcePartViewModel> TransformedParts { get; set; } = new List<AnimationResourcePartViewModel>();

			public int Duration
			{
				get
				{
					var duration = 0;
					foreach(var part in TransformedParts)
					{
						// One unparseable line makes the whole duration 1 rather than a partial
						// sum; parts of 2 and 3 frames otherwise give 5.
						if (!AnimationLine.TryParse(part.Animation, out var line))
						{
                            return 1;
						}
						duration += line.Frames.Count;
					}
					return duration;
				}
			}
		}

		public AnimationResourceTranformedPartViewModel Transform()
		{
			var result = new AnimationResourceTranformedPartViewModel();
            // With no transformations the part itself is the only result, so its duration is its
            // own frame count.
            if (!Transformations.Any())
            {
				result.TransformedParts.Add(this);
                return result;
            }
			foreach(var transformation in Transformations)
			{
				// Each transformation gets the original part and the shared result, so what the
				// result holds depends on what those calls add to it.
				transformation.Transform(this, result);
			}
			return result;
		}

		public override XElement ToXml()
		{
            var element = new XElement("AnimationResourcePartViewModel");
            // A null Animation is saved as an empty attribute and so loads back as an empty
            // string, which Error reports.
            element.Add(new XAttribute("Animation", Animation ?? string.Empty));
            element.Add(new XAttribute("Time", Time));
            element.Add(new XAttribute("Position", Position.ToCraftFormat()));
			var xTransformations = new XElement("Transformations");
			Transformations.ForEach(t => xTransformations.Add(t.ToXml()));
			element.Add(xTransformations);
			return element;
		}

		/// <summary>
		/// Resource is left unset here; AnimationResourceViewModel.FromXml links it. A missing
		/// attribute throws on .Value, and a bad Time throws FormatException.
		/// </summary>
		public static AnimationResourcePartViewModel FromXml(XElement e)
		{
			var result = new AnimationResourcePartViewModel
			{
				Animation = e.Attribute("Animation").Value,
				Time = int.Parse(e.Attribute("Time").Value),
				Position = PaintCraft.Services.Position.Parse(e.Attribute("Position").Value),
			};
            foreach(var transformation in e.XPathSelectElements("Transformations/AnimationTranslationTransformation").Select(i => AnimationTranslationTransformation.FromXml(i)))
			{
				result.Transformations.Add(transformation);
			}
			return result;
		}
    }

	public class AnimationResourceViewModel : ResourceViewModel
	{
		private string resource;

		public AnimationResourceViewModel()
		{
		}

		public string Resource
		{
			get => resource;
			set
			{
				resource = value;
				OnResourceChanged();
			}
		}

        public string ResourceName
		{
			get
			{
				// Strips the directory and extension; a null Resource gives null.
				return Path.GetFileNameWithoutExtension(Resource);
			}
		}
		public List<FrameItemViewModel> GetAllFrames()
		{
			// Nothing is cached, so every call reads and decodes the file again; null data gives
			// an empty list.
			var data = ServiceProvider.GetService<IFileService>().Load(Resource);
			if (data == null)
			{
				return new List<FrameItemViewModel>();
			}
            return data.ToGif().Select(f => new FrameItemViewModel(f)).ToList();
		}

		public List<FrameItemViewModel> GetFrames(string animation)
		{
			return GetFrames(GetAllFrames(), animation);
		}

        public override XElement ToXml()
        {
			var element = new XElement("AnimationResourceViewModel");
			element.Add(new XAttribute("DisplayName", DisplayName));
			// XAttribute rejects a null value, so Resource must be set before saving.
			element.Add(new XAttribute("Resource", Resource));
			element.Add(new XAttribute("IsEnabled", IsEnabled));
			var xParts = new XElement("Parts");
			Parts.ForEach(p => xParts.Add(p.ToXml()));
			element.Add(xParts);
			return element;
        }

		public static AnimationResourceViewModel FromXml(XElement e)
        {
			var result = new AnimationResourceViewModel
			{
				Resource = e.Attribute("Resource").Value,
				DisplayName = e.Attribute("DisplayName").Value,
				IsEnabled = e.Attribute("IsEnabled") == null || bool.Parse(e.Attribute("IsEnabled").Value),
			};
			foreach(var part in e.XPathSelectElements("Parts/AnimationResourcePartViewModel").Select(i => AnimationResourcePartViewModel.FromXml(i)))
			{
				// The back-link lets each part's Error check reach this resource's frames.
				part.Resource = result;
				result.Parts.Add(part);
			}
            return result;
        }

        public static List<FrameItemViewModel> GetFrames(List<FrameItemViewModel> frames, string animation)
		{
			// A null or empty animation returns null, not an empty list.
			List<FrameItemViewModel> result = null;
			if (!string.IsNullOrEmpty(animation))
			{
				// Frame numbers are 1-based: with 5 frames, number 0 or 6 fails the check and the
				// whole line yields an empty list rather than a partial one.
				if (!frames.Any() || !AnimationLine.TryParse(animation, out var line) || line.Frames.Any(f => f == 0 || f > frames.Count))
				{
					return new List<FrameItemViewModel>();
				}
				// int.MinValue entries, the only numbers below 1 left after the check above, are
				// skipped.
				result = line.Frames.Where(f => f != int.MinValue).Select(f => frames[f - 1]).ToList();
			}
			return result;
		}

		void OnResourceChanged()
		{
			// A null resource clears the image at once, before the background step runs.
			if (Resource == null)
			{
                ResourceImage = null;
			}
			// Loading and decoding run off the calling thread; ResourceImage is set later on the
			// main thread, and only while the resource is still the one that was loaded.
			var resource = Resource;
			Task.Run(async () =>
			{
				var data = ServiceProvider.GetService<IFileService>().Load(resource);
				// Only one decoded frame is kept as the preview bitmap; a failed load gives a null
				// image.
				var image = data != null ? new SKBitmapImageSource { Bitmap = data.ToGifFrame() } : null;
				Xamarin.Forms.Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
				{
					if (resource == Resource)
						ResourceImage = image;
				});
			});
		}
	}
}
