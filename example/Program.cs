// Example: the host's part (a drawing in the AutoCAD stand-in) and a calling tool's part (the licence).
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcObjectExtensions;
using AcRemoveApplicationsAEC.CODOnlineServiceClient;

namespace Example {
    public static class Program {
        [STAThread]
        public static void Main() {
            // Passing true for the default drawing is what creates *Model_Space, *Paper_Space and
            // layer 0; without it, the *Model_Space lookup further down throws eKeyNotFound.
            Database db = new Database(true, true);
            using (Transaction tr = db.TransactionManager.StartTransaction()) {
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                // The layer is created locked and the attributes below are put on it, so
                // Entity.Erase on one of them throws eOnLockedLayer unless the layer is unlocked
                // first; the final output reports both the attribute's erased state and the
                // layer's lock.
                ObjectId textLayer = lt.Add(new LayerTableRecord { Name = "Text", IsLocked = true });
                List<Entity> door = new List<Entity> {
                    new DBText { TextString = "links", Position = new Point3d(9, 5, 0) },
                    new DBText { TextString = "rechts", Position = new Point3d(11, 5, 0) }
                };
                ObjectId tuer = db.dtAddBlock(tr, "Tuer", door, new Point3d(10, 5, 0));

                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                BlockTableRecord ms = (BlockTableRecord)tr.GetObject(bt["*Model_Space"], OpenMode.ForWrite);
                List<AttributeReference> atts = new List<AttributeReference>();
                foreach (string nr in new[] { "T1", "T2" }) {
                    // The X offset follows the number of attributes added so far: T1 goes at 0 and
                    // T2 at 100, because atts grows only at the end of each pass.
                    BlockReference br = new BlockReference(new Point3d(100 * atts.Count, 0, 0), tuer);
                    // The reference must be appended before its attribute, because AppendAttribute
                    // attaches the attribute to the reference's ObjectId, which stays Null until
                    // dtAppendEntity has run.
                    ms.dtAppendEntity(tr, br);
                    AttributeReference att = new AttributeReference { Tag = "NR", TextString = nr, Position = new Point3d(100 * atts.Count, -3, 0), Height = 2.5, LayerId = textLayer };
                    br.AttributeCollection.AppendAttribute(att);
                    tr.AddNewlyCreatedDBObject(att, true);
                    atts.Add(att);
                }
                bt.Add(new BlockTableRecord { Name = "Grundriss", IsFromExternalReference = true });
                // A name starting with an asterisk on a record that is not a layout makes
                // IsAnonymous true, while Grundriss above is marked as an external reference.
                bt.Add(new BlockTableRecord { Name = "*U1" });

                Console.WriteLine("Blöcke: " + string.Join(", ", bt.dtGetBlockNames(tr, false)));
                Console.WriteLine("Blöcke mit anonymen: " + string.Join(", ", bt.dtGetBlockNames(tr, true)));
                Console.WriteLine("Xrefs: " + bt.dtGetXrefs(tr).Count + ", Layouts: " + bt.dtGetLayouts(tr).Count + ", Referenzen auf Tuer: " + bt.dtGetBlockReferenzen(tr, "Tuer").Count);
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(tuer, OpenMode.ForRead)) {
                    DBText t = (DBText)tr.GetObject(id, OpenMode.ForRead);
                    Console.WriteLine("Tuer: " + t.TextString + " bei " + t.Position);
                }
                DBText text = atts[0].dtConvertToText(tr, true);
                Console.WriteLine("Text: " + text.TextString + " bei " + text.Position + ", Attribut gelöscht: " + atts[0].IsErased
                    + ", Layer Text gesperrt: " + ((LayerTableRecord)tr.GetObject(textLayer, OpenMode.ForRead)).IsLocked);
                // No block named Fenster is added to this drawing, and the returned value is not
                // used.
                bt.dtGetBlockTableRecord(tr, "Fenster");
                Console.WriteLine();
                tr.Commit();
            }

            const string toolName = "AcRemoveApplicationsAEC", acadVersion = "2020";
            int toolId = License.getToolId(toolName, acadVersion);
            bool licensed = License.checkLicense(toolId, acadVersion, toolName);
            Console.WriteLine("Tool-ID: " + toolId + ", checkLicense: " + licensed);
            // doLicenseProcess runs only when checkLicense reports no valid licence for the tool
            // ID looked up from the name and version.
            if (!licensed) {
                Console.WriteLine("doLicenseProcess: " + License.doLicenseProcess(toolName, acadVersion));
            }
        }
    }
}
