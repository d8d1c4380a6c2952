/*
 * Expands an animated part into a chain of single-frame parts that move step by step, and saves
 * and loads that chain's settings as XML. Transform reads the part's animation line and pairs each
 * listed move with a frame. It appends one part per step to the target, each 250 ms after the
 * previous one and shifted by Amount in that step's direction. ToXml writes the Amount and the
 * move names in the layout that FromXml reads back.
 */
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Documents.Animation;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using static PaintCraft.Screens.Paint.AnimationResourcePartViewModel;
using static System.Xml.XPath.Extensions;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// Subclasses write derived parts onto the target and serialize their own settings; reading
    /// back is done by a static FromXml on each subclass.
    /// </summary>
    public abstract class AnimationTransformation
    {
        public abstract void Transform(AnimationResourcePartViewModel part, AnimationResourceTranformedPartViewModel target);
        public abstract XElement ToXml();
    }

    public class AnimationTranslationTransformation : AnimationTransformation
    {
        public List<Translation> Translations { get; set; } = new List<Translation>();

        public int Amount { get; set; } = 3; 

        public override void Transform(AnimationResourcePartViewModel part, AnimationResourceTranformedPartViewModel target)
        {
            int index;
            // Nothing is appended when the animation text does not parse or when no moves are set.
            if(!AnimationLine.TryParse(part.Animation, out var line) || !Translations.Any())
                return;

            var frames = new List<int>(line.Frames);

            // The leading Stop keeps the first emitted part at the source position. The list is
            // then padded with Stop so there is at least one step per frame.
            var translations = new List<Translation> { Translation.Stop };
            translations.AddRange(Translations);

            for (int i = translations.Count; i < line.Frames.Count; i++)
                translations.Add(Translation.Stop);

            index = 0;
            // Frames repeat in a cycle until there is one per step: frames [5,6] with four steps
            // become [5,6,5,6].
            for(int i = line.Frames.Count; i < translations.Count; i++)
            {
                frames.Add(line.Frames[index]);
                index = index >= line.Frames.Count - 1 ? 0 : index + 1;
            }

            int frameInterval = 250;
            var currentTime = part.Time;
            // Each emitted part takes its own clone, so later offsets don't move earlier parts.
            // For example, [Right, Right] with Amount 3 gives x offsets 0, 3 and 6 at part.Time,
            // +250 and +500.
            var currentPos = part.Position.Clone();
            for (int i = 0; i < translations.Count; i++)
            {
                var currentTranslation = translations[i];
                var currentFrame = frames[i];

                switch (currentTranslation)
                {
                    case Translation.Top:
                        currentPos.AddOffset(0, Amount);
                        break;
                    case Translation.Down:
                        currentPos.AddOffset(0, -Amount);
                        break;
                    case Translation.TopLeft:
                        currentPos.AddOffset(-Amount, Amount);
                        break;
                    case Translation.TopRight:
                        currentPos.AddOffset(Amount, Amount);
                        break;
                    case Translation.Left:
                        currentPos.AddOffset(-Amount, 0);
                        break;
                    case Translation.Right:
                        currentPos.AddOffset(Amount, 0);
                        break;
                    case Translation.DownLeft:
                        currentPos.AddOffset(-Amount, -Amount);
                        break;
                    case Translation.DownRight:
                        currentPos.AddOffset(Amount, -Amount);
                        break;
                    case Translation.Stop:
                    default:
                        break;
                }

                var animPart = new AnimationResourcePartViewModel
                {
                    Animation = currentFrame.ToString(),
                    Time = currentTime,
                    Position = currentPos.Clone(),
                };
                // Parts are added to the target's existing list, which is not cleared first.
                target.TransformedParts.Add(animPart);
                currentTime += frameInterval;
            }
        }

        public override XElement ToXml()
        {
            var transformation = new XElement(nameof(AnimationTranslationTransformation));
            transformation.Add(new XAttribute(nameof(Amount), Amount));

            var xTranslations = new XElement("Translations");
            Translations.ForEach(t => xTranslations.Add(new XElement("Translation", t.ToString())));

            transformation.Add(xTranslations);
            return transformation;
        }

        public static AnimationTranslationTransformation FromXml(XElement e)
        {
            var translationsTransformation = new AnimationTranslationTransformation
            {
                Amount = int.Parse(e.Attribute(nameof(Amount)).Value)
            };
            // Enum.Parse is case-sensitive here and throws on a name that is not a Translation
            // member.
            var translations = e.XPathSelectElements("Translations/Translation")
                .Select(i => (Translation)System.Enum.Parse(typeof(Translation), i.Value));
            foreach (var translation in translations)
                translationsTransformation.Translations.Add(translation);
            return translationsTransformation;
        }
    }
}
