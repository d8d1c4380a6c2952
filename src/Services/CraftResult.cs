/*
 * Wraps a raw JSON reply. The generic form parses it into a typed response on construction and
 * leaves IsSuccess for subclasses to set.
 */
namespace PaintCraft.Services {
    public abstract class CraftResult {
        protected string Json { get; }

        public CraftResult(string json) {
            Json = json;
        }
    }

    public abstract class CraftResultGeneric<T> : CraftResult where T : responseBody {
        protected ICraftService Service { get; } = ServiceProvider.GetService<ICraftService>();

        public CraftResultGeneric(string json) : base(json) {
            // Parsing happens in the base constructor, so Response is ready before a subclass
            // constructor body runs.
            Response = Newtonsoft.Json.JsonConvert.DeserializeObject<response<T>>(json);
        }

        protected response<T> Response { get; }
        public bool IsSuccess { get; protected set; }
    }
}
