/*
 * A collidable object that starts out disabled.
 */
namespace XnaGame {
    public class StuffObject : XObject {
        public StuffObject() {
            Enabled = false;
            Collider = true;
        }
    }
}
