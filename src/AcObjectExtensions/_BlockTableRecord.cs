/*
 * Appends an entity to a block table record and registers it with the transaction in one call,
 * returning the entity's new id.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions {
    public static class _BlockTableRecord {
        public static ObjectId dtAppendEntity(this BlockTableRecord _btr, Transaction _tr, Entity _ent) {
            ObjectId id = _btr.AppendEntity(_ent);
            _tr.AddNewlyCreatedDBObject(_ent, true);
            return id;
        }
    }
}
