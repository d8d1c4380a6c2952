/*
 * Outcome of an operation: successful by default, or failed with an error message, with an
 * optional payload object.
 */
namespace PaintCraft.Services {
    public class Result {
        public bool IsSuccess { get; set; } = true;

        public Result() { }
        public Result(string errorMessage) {
            IsSuccess = false;
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; set; }
        public object ResultObject { get; set; }
    }
}
