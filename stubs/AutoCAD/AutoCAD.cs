// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices, .Geometry,
// .ApplicationServices, .EditorInput): AutoCAD is not rebuilt. A drawing database held in
// memory, with only the members that the library, its tests and its example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Geometry {
    public struct Point3d {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Point3d(double _x, double _y, double _z) { X = _x; Y = _y; Z = _z; }
        public static Vector3d operator -(Point3d _a, Point3d _b) { return new Vector3d(_a.X - _b.X, _a.Y - _b.Y, _a.Z - _b.Z); }
        public Point3d TransformBy(Matrix3d _transform) { return _transform.Apply(this); }
        public override string ToString() { return "(" + X + "," + Y + "," + Z + ")"; }
    }
    public struct Vector3d {
        public static readonly Vector3d ZAxis = new Vector3d(0, 0, 1);
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3d(double _x, double _y, double _z) { X = _x; Y = _y; Z = _z; }
        public double DotProduct(Vector3d _v) { return X * _v.X + Y * _v.Y + Z * _v.Z; }
        public Vector3d CrossProduct(Vector3d _v) { return new Vector3d(Y * _v.Z - Z * _v.Y, Z * _v.X - X * _v.Z, X * _v.Y - Y * _v.X); }
        public Vector3d GetNormal() { double l = Math.Sqrt(DotProduct(this)); return new Vector3d(X / l, Y / l, Z / l); }
    }
    public class Plane {
        public Point3d Origin { get; }
        public Vector3d Normal { get; }
        public Plane(Point3d _origin, Vector3d _normal) { Origin = _origin; Normal = _normal.GetNormal(); }
    }
    public struct Matrix3d {
        private readonly Vector3d xAxis, yAxis, zAxis;
        private readonly Point3d origin;
        private Matrix3d(Vector3d _x, Vector3d _y, Vector3d _z, Point3d _origin) { xAxis = _x; yAxis = _y; zAxis = _z; origin = _origin; }
        // world coordinates -> the plane's own, its axes by the arbitrary axis algorithm
        public static Matrix3d WorldToPlane(Plane _plane) {
            Vector3d n = _plane.Normal;
            Vector3d w = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0) : Vector3d.ZAxis;
            Vector3d x = w.CrossProduct(n).GetNormal();
            return new Matrix3d(x, n.CrossProduct(x), n, _plane.Origin);
        }
        internal Point3d Apply(Point3d _p) {
            Vector3d d = _p - origin;
            return new Point3d(d.DotProduct(xAxis), d.DotProduct(yAxis), d.DotProduct(zAxis));
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput {
    public class Editor {
        /// <summary>
        /// This stub writes to the console, whereas AutoCAD's Editor writes to the command line of
        /// its drawing.
        /// </summary>
        public void WriteMessage(string _message) { Console.Write(_message); }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices {
    public static class Application {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
    public class DocumentCollection {
        public Document MdiActiveDocument { get; } = new Document();
    }
    public class Document {
        public Editor Editor { get; } = new Editor();
    }
}

namespace Autodesk.AutoCAD.DatabaseServices {
    public enum OpenMode { ForRead, ForWrite }

    public struct ObjectId {
        internal readonly DBObject obj;
        internal ObjectId(DBObject _obj) { obj = _obj; }
        public static readonly ObjectId Null = new ObjectId();
        public bool IsValid { get { return obj != null; } }
        public bool IsErased { get { return obj != null && obj.IsErased; } }
        public static bool operator ==(ObjectId _a, ObjectId _b) { return _a.obj == _b.obj; }
        public static bool operator !=(ObjectId _a, ObjectId _b) { return _a.obj != _b.obj; }
        public override bool Equals(object _o) { return _o is ObjectId && (ObjectId)_o == this; }
        public override int GetHashCode() { return obj == null ? 0 : obj.GetHashCode(); }
    }
    public class ObjectIdCollection : List<ObjectId> { }

    public abstract class DBObject {
        private ObjectId id, owner;
        private bool erased;
        public ObjectId ObjectId { get { return id; } }
        public ObjectId OwnerId { get { return owner; } }
        public bool IsErased { get { return erased; } }
        internal ObjectId Attach(ObjectId _owner) { id = new ObjectId(this); owner = _owner; return id; }
        public void UpgradeOpen() { }
        public void Close() { }
        public virtual void Erase(bool _erasing) { erased = _erasing; }
    }

    public class Database {
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public Database(bool _buildDefaultDrawing, bool _noDocument) {
            BlockTable bt = new BlockTable();
            LayerTable lt = new LayerTable();
            BlockTableId = bt.Attach(ObjectId.Null);
            LayerTableId = lt.Attach(ObjectId.Null);
            if (_buildDefaultDrawing) {
                bt.Add(new BlockTableRecord { Name = "*Model_Space", IsLayout = true });
                bt.Add(new BlockTableRecord { Name = "*Paper_Space", IsLayout = true });
                lt.Add(new LayerTableRecord { Name = "0" });
            }
        }
    }
    public class TransactionManager {
        public Transaction StartTransaction() { return new Transaction(); }
    }
    // changes go straight into the database: there is no undo here
    public class Transaction : IDisposable {
        /// <summary>
        /// The open mode is ignored and the same object comes back each time, so writing to an
        /// object opened ForRead succeeds in this stub, whereas AutoCAD throws eNotOpenForWrite.
        /// </summary>
        public DBObject GetObject(ObjectId _id, OpenMode _mode) {
            if (!_id.IsValid) { throw new ArgumentException("eNullObjectId"); }
            return _id.obj;
        }
        /// <summary>
        /// Empty in this stub; in AutoCAD this hands the new object to the transaction, which
        /// closes it when the transaction ends.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject _obj, bool _add) { }
        public void Commit() { }
        public void Dispose() { }
    }

    public abstract class SymbolTable : DBObject, IEnumerable {
        internal readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();
        public ObjectId this[string _name] {
            get {
                SymbolTableRecord r = records.FirstOrDefault(x => !x.IsErased && string.Equals(x.Name, _name, StringComparison.OrdinalIgnoreCase));
                if (r == null) { throw new ArgumentException("eKeyNotFound"); }
                return r.ObjectId;
            }
        }
        /// <summary>
        /// A record whose name is already in the table is added again in this stub, while AutoCAD
        /// refuses a duplicate name with eDuplicateRecordName.
        /// </summary>
        public ObjectId Add(SymbolTableRecord _record) { records.Add(_record); return _record.Attach(ObjectId); }
        public IEnumerator GetEnumerator() { return records.Select(r => r.ObjectId).GetEnumerator(); }
    }
    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }

    public abstract class SymbolTableRecord : DBObject {
        public string Name { get; set; }
    }
    public class LayerTableRecord : SymbolTableRecord {
        public bool IsLocked { get; set; }
    }
    public class BlockTableRecord : SymbolTableRecord, IEnumerable {
        private readonly List<Entity> entities = new List<Entity>();
        public bool IsLayout { get; set; }
        public bool IsFromExternalReference { get; set; }
        public bool IsFromOverlayReference { get; set; }
        public bool IsAnonymous { get { return !IsLayout && Name.StartsWith("*"); } }
        public ObjectId AppendEntity(Entity _ent) { entities.Add(_ent); return _ent.Attach(ObjectId); }
        public IEnumerator GetEnumerator() { return entities.Select(e => e.ObjectId).GetEnumerator(); }
        // the live references of this block, in all blocks and layouts of its block table
        public ObjectIdCollection GetBlockReferenceIds(bool _directOnly, bool _forceValidity) {
            ObjectIdCollection ids = new ObjectIdCollection();
            ids.AddRange(((SymbolTable)OwnerId.obj).records.OfType<BlockTableRecord>().SelectMany(b => b.entities).OfType<BlockReference>()
                .Where(r => !r.IsErased && r.BlockTableRecord == ObjectId).Select(r => r.ObjectId));
            return ids;
        }
    }

    public abstract class Entity : DBObject {
        public ObjectId LayerId { get; set; }
        public abstract void TransformBy(Matrix3d _transform);
        public override void Erase(bool _erasing) {
            // This stub checks the lock only on Erase, whereas AutoCAD already refuses to open an
            // entity on a locked layer for write, with eOnLockedLayer.
            if (LayerId.IsValid && ((LayerTableRecord)LayerId.obj).IsLocked) { throw new InvalidOperationException("eOnLockedLayer"); }
            base.Erase(_erasing);
        }
    }
    public class DBText : Entity {
        public string TextString { get; set; }
        public Point3d Position { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public override void TransformBy(Matrix3d _transform) { Position = Position.TransformBy(_transform); }
    }
    public class AttributeReference : DBText {
        public string Tag { get; set; }
    }
    public class BlockReference : Entity {
        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; }
        public AttributeCollection AttributeCollection { get; }
        public BlockReference(Point3d _position, ObjectId _blockTableRecord) {
            Position = _position;
            BlockTableRecord = _blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }
        public override void TransformBy(Matrix3d _transform) { Position = Position.TransformBy(_transform); }
    }
    public class AttributeCollection {
        private readonly BlockReference owner;
        internal AttributeCollection(BlockReference _owner) { owner = _owner; }
        /// <summary>
        /// This stub only sets the attribute's owner and keeps no list, unlike AutoCAD's
        /// collection, which can be enumerated for the appended attributes.
        /// </summary>
        public ObjectId AppendAttribute(AttributeReference _att) { return _att.Attach(owner.ObjectId); }
    }
}
