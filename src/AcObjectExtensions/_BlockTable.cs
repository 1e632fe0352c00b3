/*
 * Looks up block definitions or their ids by name and collects the reference ids for a block. It
 * also filters all definitions into external references, layouts or ordinary blocks, and builds a
 * new block from entities. Every helper opens records through the caller's transaction, and failed
 * name lookups report through AcMain.ErrorHandler.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions {
    public static class _BlockTable {
        /// <summary>
        /// Opens the record for write, so the caller's transaction must allow writing; an unknown
        /// name yields null after an error message.
        /// </summary>
        public static BlockTableRecord dtGetBlockTableRecord(this BlockTable _bt, Transaction _tr, string _Name) {
            BlockTableRecord btr = null;
            try {
                btr = (BlockTableRecord)_tr.GetObject(_bt[_Name], OpenMode.ForWrite);
            } catch {
                AcMain.ErrorHandler.PrintError(new Exception("Block \"" + _Name + "\" wurde nicht gefunden!"));
            }
            return btr;
        }
        public static ObjectId dtGetBlockTableRecordId(this BlockTable _bt, Transaction _tr, string _Name) {
            ObjectId btrId = ObjectId.Null;
            try {
                btrId = _bt[_Name];
            } catch {
                AcMain.ErrorHandler.PrintError(new Exception("Block \"" + _Name + "\" wurde nicht gefunden!"));
            }
            return btrId;
        }
        /// <summary>
        /// Returns null rather than an empty collection when the name is unknown, so callers must
        /// check before iterating.
        /// </summary>
        public static ObjectIdCollection dtGetBlockReferenzen(this BlockTable _bt, Transaction _tr, string _Name) {
            ObjectIdCollection IdsReferenzen = null;
            BlockTableRecord btr = null;
            try {
                 btr = (BlockTableRecord)_tr.GetObject(_bt[_Name], OpenMode.ForRead);
            } catch {
                AcMain.ErrorHandler.PrintError(new Exception("Block \"" + _Name + "\" wurde nicht gefunden!"));
            }
            if (btr != null) {
                IdsReferenzen =btr.GetBlockReferenceIds(false, false);
                btr.Close();
            }
            return IdsReferenzen;
        }
        public static ObjectIdCollection dtGetXrefs(this BlockTable _bt, Transaction _tr) {
            ObjectIdCollection xrefs = new ObjectIdCollection();
            BlockTableRecord btr;
            foreach (ObjectId btrId in _bt) {
                btr = (BlockTableRecord)_tr.GetObject(btrId, OpenMode.ForRead);
                if (btr.IsFromExternalReference || btr.IsFromOverlayReference) {
                    xrefs.Add(btrId);
                }
                btr.Close();
            }
            return xrefs;
        }
        public static ObjectIdCollection dtGetLayouts(this BlockTable _bt, Transaction _tr) {
            ObjectIdCollection layouts = new ObjectIdCollection();
            BlockTableRecord btr;
            foreach (ObjectId btrId in _bt) {
                btr = (BlockTableRecord)_tr.GetObject(btrId, OpenMode.ForRead);
                // Keeps only valid, non-erased records that are flagged as layouts.
                if (btrId.IsValid && !btrId.IsErased && btr.IsLayout) {
                    layouts.Add(btrId);
                }
                btr.Close();
            }
            return layouts;
        }
        public static ObjectIdCollection dtGetBlocks(this BlockTable _bt, Transaction _tr, bool _IncludeAnonym) {
            ObjectIdCollection blocks = new ObjectIdCollection();
            BlockTableRecord btr;
            foreach (ObjectId btrId in _bt) {
                btr = (BlockTableRecord)_tr.GetObject(btrId, OpenMode.ForRead);
                if (btrId.IsValid && !btrId.IsErased) {
                    // Ordinary blocks exclude layout records and both attached and overlaid
                    // external references.
                    if (!btr.IsLayout && !btr.IsFromExternalReference && !btr.IsFromOverlayReference) {
                        // With _IncludeAnonym false, records flagged anonymous are dropped; with
                        // true, every remaining record is kept.
                        if (_IncludeAnonym || !_IncludeAnonym && !btr.IsAnonymous) {
                            blocks.Add(btrId);
                        }
                    }
                }
                btr.Close();
            }
            return blocks;
        }
        /// <summary>
        /// Uses the same filter as dtGetBlocks but collects record names instead of ids, in table
        /// order.
        /// </summary>
        public static List<string> dtGetBlockNames(this BlockTable _bt, Transaction _tr, bool _IncludeAnonym) {
            List<string> blocks = new List<string>();
            BlockTableRecord btr;
            foreach (ObjectId btrId in _bt) {
                btr = (BlockTableRecord)_tr.GetObject(btrId, OpenMode.ForRead);
                if (btrId.IsValid && !btrId.IsErased) {
                    if (!btr.IsLayout && !btr.IsFromExternalReference && !btr.IsFromOverlayReference) {
                        if (_IncludeAnonym || !_IncludeAnonym && !btr.IsAnonymous) {
                            blocks.Add(btr.Name);
                        }
                    }
                }
                btr.Close();
            }
            return blocks;
        }
        /// <summary>
        /// Extends Database rather than BlockTable. If a block with this name already exists, its
        /// id is returned and the supplied entities are left untouched; otherwise a new definition
        /// is built from them.
        /// </summary>
        public static ObjectId dtAddBlock(this Database _db, Transaction _tr, string _BlockName, List<Entity> _ToAddEntities, Point3d _BasePoint) {

            BlockTable bt = (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForWrite);
            ObjectId btrId = ObjectId.Null;
            try {
                // The indexer throws for an unknown name; the exception is swallowed, so btrId
                // stays Null and marks a block to be created.
                btrId = bt[_BlockName];
            } catch { }

            if (btrId == ObjectId.Null) {
                // Create block table record
                BlockTableRecord btr = new BlockTableRecord();
                btr.Name = _BlockName;

                // The plane through the base point with a Z normal maps world coordinates into
                // block coordinates: with base point (10,5,0), an entity at (12,5,0) ends up at
                // (2,0,0) inside the definition.
                Plane plane = new Plane(_BasePoint, Vector3d.ZAxis);
                Matrix3d wcsToPlaneTransform = Matrix3d.WorldToPlane(plane);

                // Add block table record to block table
                btrId = bt.Add(btr);
                // Add entities
                foreach (Entity ent in _ToAddEntities) {
                    // An entity that fails to transform or append is skipped silently, and the
                    // remaining entities are still added.
                    try {
                        ent.TransformBy(wcsToPlaneTransform);

                        btr.dtAppendEntity(_tr, ent);
                        ent.Close();
                    } catch { }
                }
                btr.Close();
            }
            bt.Close();
            return btrId;
        }

    }
}
