/*
 * Reads and sets a layer's lock through a transaction: dtLayerIsLocked opens the layer for read
 * and, when asked to unlock, reopens it for write through dtLayerLockUnlock, still returning the
 * state from before the change.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions {
    public static class _Layer {
        /// <summary>
        /// Gibt zurück, ob der Layer gesperrt war; mit _Unlock wird er dann entsperrt.
        /// </summary>
        public static bool dtLayerIsLocked(ObjectId _LayerId, bool _Unlock, Transaction _tr) {
            LayerTableRecord ltr = (LayerTableRecord)_tr.GetObject(_LayerId, OpenMode.ForRead);
            bool wasLocked = ltr.IsLocked;
            if (wasLocked && _Unlock) {
                dtLayerLockUnlock(_LayerId, false, _tr);
            }
            return wasLocked;
        }
        public static void dtLayerLockUnlock(ObjectId _LayerId, bool _Lock, Transaction _tr) {
            LayerTableRecord ltr = (LayerTableRecord)_tr.GetObject(_LayerId, OpenMode.ForWrite);
            ltr.IsLocked = _Lock;
        }
    }
}
