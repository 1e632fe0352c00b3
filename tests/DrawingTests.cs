/*
 * Tests the block-table and attribute extension methods from AcObjectExtensions on a drawing that
 * each test builds from scratch. xUnit makes a new DrawingTests instance for every test, so the
 * constructor's Database, its open transaction and the fixture objects are never shared between
 * tests. Parallel running is switched off for the assembly, so a test that redirects Console.Out
 * captures only its own output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcObjectExtensions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AcRemoveApplicationsAEC.Tests {
    // Each test gets a new drawing: block Tuer with one text, referenced twice in model space
    // (one reference erased), an attribute on the locked layer Text, an xref, an overlay and an anonymous block.
    public class DrawingTests {
        /// <summary>
        /// Creating the Database with its default contents supplies model and paper space, the only
        /// two layouts that FindsLayouts expects.
        /// </summary>
        private readonly Database db = new Database(true, true);
        /// <summary>
        /// One transaction, opened in the constructor, through which every test reads and writes.
        /// </summary>
        private readonly Transaction tr;
        private readonly BlockTable bt;
        private readonly ObjectId textLayer, tuer;
        private readonly BlockReference door;
        /// <summary>
        /// LayerId is set only in the constructor, because textLayer does not exist until that
        /// layer has been added.
        /// </summary>
        private readonly AttributeReference att = new AttributeReference { Tag = "NR", TextString = "T1", Position = new Point3d(1, 2, 0), Height = 2.5 };

        public DrawingTests() {
            tr = db.TransactionManager.StartTransaction();
            // The layer is created locked, so the delete test can check that the lock is back
            // after the attribute on it is erased.
            textLayer = ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite)).Add(new LayerTableRecord { Name = "Text", IsLocked = true });
            // The text sits at (12,7) and the base point is (10,5);
            // AddsBlockRelativeToBasePointAndKeepsExistingOne expects (2,2) inside the block.
            tuer = db.dtAddBlock(tr, "Tuer", new List<Entity> { new DBText { TextString = "A", Position = new Point3d(12, 7, 0) } }, new Point3d(10, 5, 0));
            // Opened for write after dtAddBlock, so that the Add calls below can put new records
            // into it.
            bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
            BlockTableRecord ms = (BlockTableRecord)tr.GetObject(bt["*Model_Space"], OpenMode.ForWrite);
            door = new BlockReference(new Point3d(0, 0, 0), tuer);
            ms.dtAppendEntity(tr, door);
            att.LayerId = textLayer;
            door.AttributeCollection.AppendAttribute(att);
            // A second reference is appended and then erased, so only door counts as a live
            // reference of Tuer.
            BlockReference erased = new BlockReference(new Point3d(5, 0, 0), tuer);
            ms.dtAppendEntity(tr, erased);
            erased.Erase(true);
            // The records are added in the order Xref, Overlay, *U1, and the tests expect that
            // order back. *U1 is the anonymous block.
            bt.Add(new BlockTableRecord { Name = "Xref", IsFromExternalReference = true });
            bt.Add(new BlockTableRecord { Name = "Overlay", IsFromOverlayReference = true });
            bt.Add(new BlockTableRecord { Name = "*U1" });
        }

        [Fact]
        public void FindsBlockAndReportsMissingOneOnCommandLine() {
            Assert.Equal("Tuer", bt.dtGetBlockTableRecord(tr, "Tuer").Name);
            Assert.Equal(tuer, bt.dtGetBlockTableRecordId(tr, "Tuer"));
            // Missing blocks are reported on the console here. It is redirected so the text can be
            // checked, and restored in finally so a failed assertion does not leave it redirected.
            TextWriter console = Console.Out;
            StringWriter commandLine = new StringWriter();
            Console.SetOut(commandLine);
            try {
                Assert.Null(bt.dtGetBlockTableRecord(tr, "Fenster"));
                Assert.Equal(ObjectId.Null, bt.dtGetBlockTableRecordId(tr, "Fenster"));
            } finally {
                Console.SetOut(console);
            }
            // The two lookups each write one message that starts with a newline.
            Assert.Equal("\nBlock \"Fenster\" wurde nicht gefunden!\nBlock \"Fenster\" wurde nicht gefunden!", commandLine.ToString());
        }

        [Fact]
        public void FindsLiveReferencesOfBlock() {
            Assert.Equal(new[] { door.ObjectId }, bt.dtGetBlockReferenzen(tr, "Tuer"));
            // A block that does not exist gives null, not an empty list.
            Assert.Null(bt.dtGetBlockReferenzen(tr, "Fenster"));
        }

        [Fact]
        public void FindsXrefsAndOverlaysOnly() {
            Assert.Equal(new[] { "Xref", "Overlay" }, bt.dtGetXrefs(tr).Select(id => ((BlockTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name));
        }

        [Fact]
        public void FindsLayouts() {
            Assert.Equal(new[] { "*Model_Space", "*Paper_Space" }, bt.dtGetLayouts(tr).Select(id => ((BlockTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name));
        }

        [Fact]
        public void ListsBlocksWithoutLayoutsOrXrefsAndAnonymousOnlyWhenAsked() {
            // The flag only adds anonymous blocks; layouts and xrefs are left out either way.
            Assert.Equal(new[] { "Tuer" }, bt.dtGetBlockNames(tr, false));
            Assert.Equal(new[] { "Tuer", "*U1" }, bt.dtGetBlockNames(tr, true));
            Assert.Equal(new[] { tuer }, bt.dtGetBlocks(tr, false));
            Assert.Equal(new[] { tuer, bt["*U1"] }, bt.dtGetBlocks(tr, true));
        }

        [Fact]
        public void AddsBlockRelativeToBasePointAndKeepsExistingOne() {
            BlockTableRecord btr = (BlockTableRecord)tr.GetObject(tuer, OpenMode.ForRead);
            DBText text = (DBText)tr.GetObject(btr.Cast<ObjectId>().Single(), OpenMode.ForRead);
            Assert.Equal(new Point3d(2, 2, 0), text.Position);

            DBText other = new DBText();
            // Adding under a name that already exists returns the existing id and leaves the new
            // entity outside the database, so its ObjectId stays invalid.
            Assert.Equal(tuer, db.dtAddBlock(tr, "Tuer", new List<Entity> { other }, new Point3d(0, 0, 0)));
            Assert.Single(btr.Cast<ObjectId>());
            Assert.False(other.ObjectId.IsValid);
        }

        [Fact]
        public void ConvertsAttributeToText() {
            // This overload only copies text, position, height and layer; the attribute stays as
            // it was.
            DBText text = att.dtConvertToText();
            Assert.Equal(new object[] { "T1", new Point3d(1, 2, 0), 2.5, textLayer }, new object[] { text.TextString, text.Position, text.Height, text.LayerId });
            Assert.False(att.IsErased);
        }

        [Fact]
        public void ConvertingWithDeleteErasesAttributeAndLocksLayerAgain() {
            Assert.Equal("T1", att.dtConvertToText(tr, true).TextString);
            Assert.True(att.IsErased);
            Assert.True(((LayerTableRecord)tr.GetObject(textLayer, OpenMode.ForRead)).IsLocked);
        }

        [Fact]
        public void ConvertingLeavesAttributeOfErasedOwnerAlone() {
            // Once the owning reference is erased, converting gives a DBText with no text and does
            // not touch the attribute.
            door.Erase(true);
            Assert.Null(att.dtConvertToText(tr, true).TextString);
            Assert.False(att.IsErased);
        }
    }
}
