/*
 * Adds a node ID and an active flag to the bitmap description.
 */
namespace POEMate {
    public class StartNode : POEBitmap {
        public int NodeID;
        public bool IsActive;
        public StartNode(PoEClasses.Art2D frame, float TW, float TH) : base(frame, TW, TH) {
        }
        public StartNode() {
        }
    }
}
