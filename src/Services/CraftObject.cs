/*
 * Base for anything sent to the game as command text, with default XML and factory behaviour keyed
 * on the runtime type.
 */
using System;
using System.Xml.Linq;

namespace PaintCraft.Services {
    public abstract class CraftObject {
        protected ICraftService Service { get; } = ServiceProvider.GetService<ICraftService>();
        public abstract string ToCraftFormat();
        public virtual XElement ToXml() => new XElement(GetType().Name);
        /// <summary>
        /// The subclass needs a public parameterless constructor.
        /// </summary>
        public virtual object FromXml() => Activator.CreateInstance(this.GetType());
    }
}
