using System;
using Autodesk.AutoCAD.ApplicationServices;

namespace AcMain {
    public static class ErrorHandler {
        /// <summary>
        /// Schreibt die Fehlermeldung in die Befehlszeile der aktiven Zeichnung.
        /// </summary>
        public static void PrintError(Exception _ex) {
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + _ex.Message);
        }
    }
}
