/*
 * Gives subclasses a hook for their component setup, which runs when they call Initialize.
 */
namespace PaintCraft.Services {
    public abstract class Controller {
        protected void Initialize() {
            this.InitializeComponents();
        }
        protected virtual void InitializeComponents() { }
    }
}
