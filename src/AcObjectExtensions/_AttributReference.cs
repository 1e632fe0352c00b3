/*
 * Turns a block attribute into a standalone single-line text entity by copying each same-named
 * readable property onto a new DBText through reflection; the transaction overload can also erase
 * the source attribute.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions {
    public static class _AttributReference {
        /// <summary>
        /// The new text belongs to no database yet, so the caller must add it.
        /// </summary>
        public static DBText dtConvertToText(this AttributeReference _att) {
            DBText textAtt = new DBText();
            CopyObjectProperties(_att, textAtt);

            return textAtt;
        }
        /// <summary>
        /// If the owner is erased, nothing is copied and a blank DBText comes back; the layer lock
        /// flag decides whether dtLayerLockUnlock runs after the erase.
        /// </summary>
        public static DBText dtConvertToText(this AttributeReference _att, Transaction _tr,bool _DeleteAttrib) {
            DBText textAtt = new DBText();
            bool wasLocked;
            if (!_att.OwnerId.IsErased) {
                textAtt = _att.dtConvertToText();
                if (_DeleteAttrib) {
                    // delete the attribute afterwards...
                    wasLocked = _Layer.dtLayerIsLocked(_att.LayerId, true, _tr);
                    _att.UpgradeOpen();
                    _att.Erase(true);
                    if (wasLocked) {
                        _Layer.dtLayerLockUnlock(_att.LayerId, true, _tr);
                    }
                }
            }
            return textAtt;
        }
        private static void CopyObjectProperties(object _entSource, object _entTarget) {
            System.Reflection.PropertyInfo[] piTarget = _entTarget.GetType().GetProperties();
            System.Reflection.PropertyInfo[] piSource = _entSource.GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo ptarget in piTarget) {
                foreach (System.Reflection.PropertyInfo psource in piSource) {
                    // Names match case-insensitively; a read-only target ends the search for that
                    // name, and a value its setter rejects is dropped silently.
                    if (psource.CanRead && psource.Name.ToUpper().Equals(ptarget.Name.ToUpper())) {
                        if (!ptarget.CanWrite) { break; } // Property has no Set method. propertyobj is read only
                        try {
                            ptarget.SetValue(_entTarget, psource.GetValue(_entSource, null), null);
                        } catch { }
                        break; // next iteration for target properties
                    }
                }
            }
        }
    }
}
