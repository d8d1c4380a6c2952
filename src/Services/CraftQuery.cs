/*
 * Queries resend their command until OnQuery accepts a reply; the generic form first wraps each
 * reply in a typed result.
 */
using Newtonsoft.Json;

namespace PaintCraft.Services {
    public abstract class CraftQuery : CraftObject {
        public abstract object Query();

        protected internal virtual bool OnQuery(string message) => true;
    }

    public abstract class CraftQueryGeneric<T> : CraftQuery where T : CraftResult {
        protected internal override bool OnQuery(string message) {
            // T needs a public constructor that takes the reply string, or CreateInstance throws.
            var result = (T)System.Activator.CreateInstance(typeof(T), new object[] { message });
            return OnResult(result);
        }

        protected virtual bool OnResult(T result) => false;
    }
}
